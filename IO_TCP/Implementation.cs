/*
 * Bridges a network device to standard input and output and to a local TCP relay. Each input line
 * is hex decoded and written to the device and answered "SEND 06", while a failed line prints
 * "SEND 15" and ends the process. A background thread prints each chunk the device sends as a
 * "RECV 06" hex line and copies it to the relay. Relay data is written straight to the device. All
 * three paths share the two static fields, which are set before "PROC 06" is printed.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using IO_Tools;

internal class Implementation
{
    private static TCPRelay RelayService;
    private static NetworkStream DeviceStream;

    [CLAP.Empty]
    [CLAP.Help]
    public static void Help(string Help)
    {
        Console.WriteLine(Help);
    }

    [CLAP.Verb(IsDefault = true)]
    public static void Open(
        [CLAP.Aliases("h")][CLAP.Required] string Hostname,
        [CLAP.Aliases("p")][CLAP.DefaultValue(1234)] int Port,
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

            // The relay exists before the device connects, because the reader thread writes to it
            // as soon as it starts.
            RelayService = new TCPRelay(TCPRelay);
            RelayService.DataReceived += new TCPRelayDataReceivedEventHandler(TCPRelayDataReceivedHandler);

            var Client = new TcpClient();
            Client.Connect(Hostname, Port);
            DeviceStream = Client.GetStream();
            new Thread(new ThreadStart(ReadDevice)).Start();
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
                    DeviceStream.Write(SendBuffer, 0, SendBuffer.Length);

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
    /// When the device closes the connection the tool ends, and the host starts it again, which
    /// connects anew.
    /// </summary>
    private static void ReadDevice()
    {
        byte[] Buffer = new byte[4096];
        int BytesRead;
        try
        {
            while ((BytesRead = DeviceStream.Read(Buffer, 0, Buffer.Length)) > 0)
            {
                // Copies only the bytes read, so a 10-byte read gives a 10-byte array and the
                // buffer can be reused for the next read.
                byte[] Data = Buffer[..BytesRead];
                Console.WriteLine("RECV 06 " + IO_Tools.Convert.BytesToHexString(Data));
                RelayService.Write(Data);
            }
        }
        catch (Exception)
        {
        }
        // Reached both on a zero-byte read, when the device closes the connection, and on a read
        // error.
        Environment.Exit(0);
    }

    private static void TCPRelayDataReceivedHandler(Object Sender, TCPRelayDataReceivedEventArgs Args)
    {
        try
        {
            // Relay writes report nothing on standard output, and a failed write is dropped.
            DeviceStream.Write(Args.Buffer, 0, Args.Buffer.Length);
        }
        catch (Exception)
        {

        }
    }
}
