using System;
using System.IO;
using System.Linq;
using System.Threading;
using IO_Tools;

internal class Implementation
{
    private static TCPRelay RelayService;
    private static FileStream DeviceWriter;

    [CLAP.Empty]
    [CLAP.Help]
    public static void Help(string Help)
    {
        Console.WriteLine(Help);
    }

    /// <summary>
    /// The USB HID devices the system has, as their device nodes (/dev/hidraw0, ...).
    /// </summary>
    [CLAP.Verb]
    public static void List()
    {
        foreach (string Device in Directory.GetFiles("/dev", "hidraw*").Order())
        {
            Console.WriteLine(Device);
        }
    }

    /// <summary>
    /// Reads and writes the raw reports of the device node: each stdin line is written as one
    /// report (its first byte the report number, 0 when the device has none), each report read is
    /// printed as one RECV line.
    /// </summary>
    [CLAP.Verb(IsDefault = true)]
    public static void Open(
        [CLAP.Aliases("d")][CLAP.Required] string Device,
        [CLAP.Aliases("t")][CLAP.DefaultValue(0)] int TCPRelay,
        [CLAP.Aliases("w")][CLAP.DefaultValue(0)] int WatchParentPID
        )
    {
        try
        {
            if (WatchParentPID > 0)
            {
                Process.AttachToPid(WatchParentPID);
            }

            RelayService = new TCPRelay(TCPRelay);
            RelayService.DataReceived += new TCPRelayDataReceivedEventHandler(TCPRelayDataReceivedHandler);

            var DeviceReader = new FileStream(Device, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 0);
            DeviceWriter = new FileStream(Device, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 0);
            new Thread(new ThreadStart(() => ReadDevice(DeviceReader))).Start();
            Console.WriteLine("PROC 06");

            while (true)
            {
                string InputLine = Console.ReadLine() ?? "exit";
                if (InputLine.Equals("exit"))
                {
                    Environment.Exit(0);
                }
                try
                {
                    byte[] SendBuffer = IO_Tools.Convert.HexStringToBytes(InputLine);
                    DeviceWriter.Write(SendBuffer, 0, SendBuffer.Length);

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
    /// When the device is unplugged the tool ends, and the host starts it again.
    /// </summary>
    private static void ReadDevice(FileStream DeviceReader)
    {
        byte[] Buffer = new byte[4096];
        int BytesRead;
        try
        {
            while ((BytesRead = DeviceReader.Read(Buffer, 0, Buffer.Length)) > 0)
            {
                byte[] Data = Buffer[..BytesRead];
                Console.WriteLine("RECV 06 " + IO_Tools.Convert.BytesToHexString(Data));
                RelayService.Write(Data);
            }
        }
        catch (Exception)
        {
        }
        Environment.Exit(0);
    }

    private static void TCPRelayDataReceivedHandler(Object Sender, TCPRelayDataReceivedEventArgs Args)
    {
        try
        {
            DeviceWriter.Write(Args.Buffer, 0, Args.Buffer.Length);
        }
        catch (Exception)
        {

        }
    }
}
