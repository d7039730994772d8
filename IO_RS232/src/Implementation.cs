/*
 * Implements CLAP command verbs for a serial console. List prints the available port names. Open,
 * the default verb, configures and opens a port, then turns each standard-input line from hex text
 * into bytes and writes it to the port. Bytes arriving on the port are printed as hex and
 * forwarded to a TCPRelay, and bytes from the relay are written to the port. The two static fields
 * are shared by Open and both event handlers, and any failure prints a status line with the
 * exception message and exits with code 0.
 */
using System;
using IO_Tools;

internal class Implementation
{
    private static TCPRelay RelayService;
    private static System.IO.Ports.SerialPort PortHandle;

    /// <summary>
    /// CLAP supplies the help text as the argument, and it is printed unchanged.
    /// </summary>
    [CLAP.Empty]
    [CLAP.Help]
    public static void Help(string Help)
    {
        Console.WriteLine(Help);
    }
    
    [CLAP.Verb]
    public static void List()
    {
        string[] Ports = System.IO.Ports.SerialPort.GetPortNames();
        foreach (string Port in Ports)
        {
            Console.WriteLine(Port);
        }
    }

    [CLAP.Verb(IsDefault = true)]
    public static void Open(
        [CLAP.Aliases("p")][CLAP.Required] string PortName, 
        [CLAP.Aliases("b")][CLAP.DefaultValue(9600)] int BaudRate, 
        [CLAP.Aliases("a")][CLAP.DefaultValue(8)] int DataBits,  
        [CLAP.Aliases("s")] [CLAP.DefaultValue(0)] int StopBits,
        [CLAP.Aliases("r")][CLAP.DefaultValue("NONE")] string Parity,
        [CLAP.Aliases("t")][CLAP.DefaultValue(0)] int TCPRelay,
        [CLAP.Aliases("w")][CLAP.DefaultValue(0)] int WatchParentPID
        )
    {
        try
        {
            // Only a positive PID is attached, so the default 0 skips this step.
            if (WatchParentPID > 0)
            {
                Process.AttachToPid(WatchParentPID);
            }

            // The relay is created even when the port argument is left at its default of 0. Its
            // handler is subscribed before the serial port opens.
            RelayService = new TCPRelay(TCPRelay);
            RelayService.DataReceived += new TCPRelayDataReceivedEventHandler(TCPRelayDataReceivedHandler);

            PortHandle = new System.IO.Ports.SerialPort()
            {
                PortName = PortName,
                BaudRate = BaudRate,
                DataBits = DataBits,
            };

            // Any value other than 1 or 2, including the default 0, leaves the port's StopBits
            // unchanged.
            switch (StopBits)
            {
                case 1:
                    PortHandle.StopBits = System.IO.Ports.StopBits.One;
                    break;
                case 2:
                    PortHandle.StopBits = System.IO.Ports.StopBits.Two;
                    break;
            }

            // The match is case-sensitive, so "NONE", "even" or any other text leaves Parity
            // unchanged.
            switch (Parity)
            {
                case "EVEN":
                    PortHandle.Parity = System.IO.Ports.Parity.Even;
                    break;
                case "ODD":
                    PortHandle.Parity = System.IO.Ports.Parity.Odd;
                    break;
            }

            // The handler is subscribed before Open, so it is already in place when the first
            // bytes arrive.
            PortHandle.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(SerialDataReceivedHandler);
            PortHandle.Open();
            Console.WriteLine("PROC 06");

            // Read-eval-print loop
            while (true)
            {
                // ReadLine returns null at end of input, which ends the tool like "exit".
                string InputLine = Console.ReadLine() ?? "exit";
                if (InputLine.Equals("exit")) { 
                    // Sometimes the serial port handlers below don't return
                    // and threads are left active. Need to manually exit.
                    Environment.Exit(0);
                }
                try
                {
                    // A malformed hex line or a failed write prints a SEND failure line and ends
                    // the whole process.
                    byte[] SendBuffer = IO_Tools.Convert.HexStringToBytes(InputLine);                    
                    PortHandle.Write(SendBuffer, 0, SendBuffer.Length);
                    
                    Console.WriteLine("SEND 06");
                }
                catch (Exception ExceptionInfo)
                {
                    Console.WriteLine("SEND 15 " + ExceptionInfo.Message);
                    Environment.Exit(0);
                }
            }
        }
        catch (Exception ExceptionInfo)
        {
            Console.WriteLine("PROC 15 " + ExceptionInfo.Message);
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// SerialPort raises this on its own thread, not the input loop's. It reads only the bytes
    /// counted at entry, since later bytes raise another event. The same buffer is printed and then
    /// relayed.
    /// </summary>
    private static void SerialDataReceivedHandler(object Sender, System.IO.Ports.SerialDataReceivedEventArgs Args)
    {
        var SerialPort = (System.IO.Ports.SerialPort)Sender;
        int BytesToRead = SerialPort.BytesToRead;
        byte[] Buffer = new byte[BytesToRead];

        SerialPort.Read(Buffer, 0, BytesToRead);
        Console.WriteLine("RECV 06 " + IO_Tools.Convert.BytesToHexString(Buffer));

        RelayService.Write(Buffer);
    }

    /// <summary>
    /// Write failures are discarded, so bytes from the relay that cannot reach the port are dropped
    /// silently and the tool keeps running.
    /// </summary>
    private static void TCPRelayDataReceivedHandler(Object Sender, TCPRelayDataReceivedEventArgs Args)
    {
        try
        {
            PortHandle.Write(Args.Buffer, 0, Args.Buffer.Length);
        }
        catch (Exception)
        {
            
        }
    }
}
