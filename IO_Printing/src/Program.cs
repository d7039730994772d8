/*
 * Sends raw bytes to a named Windows printer through the winspool spooler. Main passes the
 * arguments to CLAP.Parser, which runs the matching verb of Implementation; any exception escaping
 * it prints "PROC 15" and exits. The Open verb stores the printer name in shared static state and
 * creates a relay whose received buffers are also printed. It then prints "PROC 06" and reads hex
 * lines from standard input, answering "SEND 06" or "SEND 15" with the error for each. Both the
 * console loop and the relay handler go through PrintRaw, which opens a fresh spooler job per
 * call, so PrinterName must be set before either one runs.
 */
using IO_Tools;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// PROC 06 = READY
// PROC 15 = FAILED
// SEND 06 = OK
// SEND 15 = FAILED

internal class Program
{
    public static void Main(string[] args)
    {
        try
        {
            CLAP.Parser.Run<Implementation>(args);
        }
        catch (Exception E)
        {
            Console.WriteLine("PROC 15 " + E.Message);
            // Failure shows only in the "PROC 15" line, because the exit code stays 0.
            Environment.Exit(0);
        }
    }
}

//##########################################################################>

internal class Implementation
{
    /// <summary>
    /// Shared by Open and the relay handler, and set once in Open before any print.
    /// </summary>
    private static TCPRelay? RelayService = null;
    private static string PrinterName = "";

    //----------------------------------> CLAP 

    [DllImport("winspool.drv", EntryPoint = "OpenPrinter", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern long OpenPrinter(string pPrinterName, ref IntPtr phPrinter, int pDefault);

    [DllImport("winspool.drv", EntryPoint = "StartDocPrinter", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern long StartDocPrinter(IntPtr hPrinter, Int32 Level, ref DOCINFO pDocInfo);

    [DllImport("winspool.drv", EntryPoint = "StartPagePrinter", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern long StartPagePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", EntryPoint = "WritePrinter", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern long WritePrinter(IntPtr hPrinter, byte[] data, Int32 buf, ref Int32 pcWritten);

    [DllImport("winspool.drv", EntryPoint = "EndPagePrinter", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern long EndPagePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", EntryPoint = "EndDocPrinter", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern long EndDocPrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", EntryPoint = "ClosePrinter", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern long ClosePrinter(IntPtr hPrinter);

    [CLAP.Empty]
    [CLAP.Help]
    public static void Help(string Help)
    {
        Console.WriteLine(Help);
    }

    [CLAP.Verb]
    public static void List()
    {
        foreach (string Printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
        {
            Console.WriteLine(Printer);
        }
    }

    [CLAP.Verb]
    public static void Open(
        [CLAP.Aliases("p"), CLAP.Required()] string Printer,
        [CLAP.Aliases("t"), CLAP.DefaultValue(0)] int TCPRelay,
        [CLAP.Aliases("w"), CLAP.DefaultValue(0)] int WatchParentPID
    )
    {
        try
        {
            if (WatchParentPID > 0)
            {
                IO_Tools.Process.AttachToPid(WatchParentPID);
            }
            // Set before the relay exists, so prints triggered by the relay already see the target
            // printer.
            PrinterName = Printer;
            // The -t value, 0 by default, is passed to the relay as given, and relay data is
            // printed without any console reply.
            RelayService = new TCPRelay(TCPRelay);
            RelayService.DataReceived += TCPRelayDataReceivedHandler;

            Console.WriteLine("PROC 06"); // Service ready!

            while (true)
            {
                // ReadLine returns null at end of input, which ends the tool like "exit".
                string Data = Console.ReadLine() ?? "exit";

                // Only the exact text "exit" ends the loop, and every other line is treated as
                // hex.
                if (Data.Equals("exit")) { Environment.Exit(0); }

                try
                {
                    // A hex conversion error is caught below just like a print error.
                    PrintRaw(IO_Tools.Convert.HexStringToBytes(Data));
                    Console.WriteLine("SEND 06"); // OK!
                }
                catch (Exception E)
                {
                    Console.WriteLine("SEND 15 " + E.Message); // Failed!
                    // The first failed job is reported with "SEND 15" and then ends the tool.
                    Environment.Exit(0);
                }
            }
        }
        catch (Exception E)
        {
            Console.WriteLine("PROC 15 " + E.Message);
            Environment.Exit(0);
        }
    }

    //----------------------------------> Function

    private static void PrintRaw(byte[] Data)
    {
        // If OpenPrinter fails, Printed starts false and stays false through every &=, so the job
        // ends in the exception below.
        IntPtr hPrinter = new IntPtr(0);
        Int32 dwWritten = 0;

        DOCINFO di = new DOCINFO
        {
            pDocName = "IO RAW Printingjob",
            pDataType = "RAW"
        };

        // Each call opens its own print job. The page, document and printer are closed afterwards
        // in the reverse order they were opened; a step the spooler refuses fails the job once
        // the printer is closed.
        bool Printed = OpenPrinter(PrinterName, ref hPrinter, 0) != 0;
        // Level 1 makes the spooler read di as DOC_INFO_1, and pOutputFile is left null so the
        // output goes to the printer itself.
        Printed &= StartDocPrinter(hPrinter, 1, ref di) != 0;
        Printed &= StartPagePrinter(hPrinter) != 0;

        try
        {
            // The bytes are sent as they are, so the length is the byte count.
            Printed &= WritePrinter(hPrinter, Data, Data.Length, ref dwWritten) != 0;
        }
        catch (Exception ex)
        {
            // The exception is only logged to stderr, the page and document are still closed, and
            // Printed keeps the value it had before the write.
            Console.Error.WriteLine(ex.Message);
        }

        Printed &= EndPagePrinter(hPrinter) != 0;
        Printed &= EndDocPrinter(hPrinter) != 0;
        // The result of ClosePrinter is not counted in Printed.
        ClosePrinter(hPrinter);
        // A single false step among open, start, write and end is enough to throw, and this
        // happens after the handle is released.
        if (!Printed) { throw new Exception("The printer " + PrinterName + " did not take the job"); }
    }

    //--------------------------------> Events

    private static void TCPRelayDataReceivedHandler(object? Sender, TCPRelayDataReceivedEventArgs Args)
    {
        try
        {
            // Relay data goes through the same PrintRaw, but failures are discarded here, so they
            // are neither reported nor end the process.
            PrintRaw(Args.Buffer);
        }
        catch (Exception)
        {
        }
    }
}
