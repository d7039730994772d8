/*
 * Sends a file's bytes unchanged to a Windows printer through the spooler as one RAW job; the
 * bytes are not checked or converted. Each spooler step goes through Check, which turns a failed
 * call into a Win32Exception carrying the last system error. An exception that reaches Main is
 * printed as a "PROC 15" line with exit code 0.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

// PROC 06 = PRINTED
// PROC 15 = FAILED

internal class Program
{
    /*
     * PDF console tool
     *
     * "PDFPrint print -p=<printer> -f=<file>" hands the PDF document to the printer as one raw
     * print job through the print spooler, then exits.
     *
     */

    public static void Main(string[] args)
    {
        try
        {
            CLAP.Parser.Run<Implementation>(args);
        }
        catch (Exception E)
        {
            Console.WriteLine("PROC 15 " + E.Message);
            Environment.Exit(0);
        }
    }
}

/// <summary>
/// Laid out as the spooler's level 1 document info, so the field order and the wide strings must
/// stay as they are; Print leaves pOutputFile null.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct DOCINFO
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pDocName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pOutputFile;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pDataType;
}

internal class Implementation
{
    /// <summary>
    /// SetLastError keeps each failing call's error code for the Win32Exception that Check throws.
    /// </summary>
    [DllImport("winspool.drv", EntryPoint = "OpenPrinter", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool OpenPrinter(string pPrinterName, ref IntPtr phPrinter, int pDefault);

    [DllImport("winspool.drv", EntryPoint = "StartDocPrinter", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int StartDocPrinter(IntPtr hPrinter, Int32 Level, ref DOCINFO pDocInfo);

    [DllImport("winspool.drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
    private static extern bool StartPagePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", EntryPoint = "WritePrinter", SetLastError = true)]
    private static extern bool WritePrinter(IntPtr hPrinter, byte[] data, Int32 buf, ref Int32 pcWritten);

    [DllImport("winspool.drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
    private static extern bool EndPagePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
    private static extern bool EndDocPrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", EntryPoint = "ClosePrinter")]
    private static extern bool ClosePrinter(IntPtr hPrinter);

    [CLAP.Empty]
    [CLAP.Help]
    public static void Help(string Help)
    {
        Console.WriteLine(Help);
    }

    [CLAP.Verb]
    public static void Print(
        [CLAP.Aliases("p"), CLAP.Required()] string Printer,
        [CLAP.Aliases("f"), CLAP.Required()] string File
    )
    {
        // The whole file is read first, so a missing or unreadable file fails before any printer
        // is opened.
        byte[] Data = System.IO.File.ReadAllBytes(File);
        IntPtr hPrinter = IntPtr.Zero;
        Int32 dwWritten = 0;
        DOCINFO di = new DOCINFO
        {
            pDocName = Path.GetFileName(File),
            pDataType = "RAW"
        };

        // Opened outside the try, because when opening fails there is no handle to close.
        Check(OpenPrinter(Printer, ref hPrinter, 0));
        try
        {
            // StartDocPrinter returns the job number, and zero on failure.
            Check(StartDocPrinter(hPrinter, 1, ref di) != 0);
            Check(StartPagePrinter(hPrinter));
            Check(WritePrinter(hPrinter, Data, Data.Length, ref dwWritten));
            Check(EndPagePrinter(hPrinter));
            Check(EndDocPrinter(hPrinter));
        }
        finally
        {
            // Runs even when a step throws, so the printer handle is released on every path.
            ClosePrinter(hPrinter);
        }
        // Reached only after every step has returned success.
        Console.WriteLine("PROC 06");
    }

    private static void Check(bool Succeeded)
    {
        if (!Succeeded) { throw new Win32Exception(); }
    }
}
