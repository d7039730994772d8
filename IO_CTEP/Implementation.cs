/*
 * Bridges the till and CTEP payment terminals as a console process: Open starts the CTEP service,
 * then reads hex-encoded EasyCTEP requests from STDIN, while requests arriving over the TCP relay
 * take the same path into HandleRequest. HandleRequest parses the request, waits briefly for the
 * addressed terminal, and starts a sale or refund or resets the running transaction. Results come
 * back through the library's delegate into Reply, which encodes the answer and sends it both as a
 * hex line on STDOUT and over the relay. Console lines start with PROC (process state), SEND
 * (input acknowledgement) or RECV (answer), followed by 06 for success or 15 for failure. The
 * relay and service live in static fields, so Open must run before any request is handled.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CTEPDotNetLib;
using CTEPDotNetLib.Transactions.Retail;
using IO_Tools;

/// <summary>
/// EasyCTEP requests: ESC, request code (0x642 sale, 0x643 refund, 0x644 cancel), terminal id (8),
/// transaction id (10 digits), amount in cents (10 digits). Answers: 0x06 or 0x21 ('!'), the request
/// code in 4 bytes, the terminal id, then on success the transaction id and, each after 0x1D, card
/// brand name, card brand identifier, client ticket and 0x01 when a signature is required; on error
/// the terminal's 4-digit incident code.
/// </summary>
internal class Implementation : IServiceListener
{
    private static TCPRelay RelayService;
    private static Service CTEPService;
    private static readonly object OutputLock = new();

    [CLAP.Empty]
    [CLAP.Help]
    public static void Help(string Help)
    {
        Console.WriteLine(Help);
    }

    /// <summary>CTEP terminals connect in over TCP, so there is no device to choose.</summary>
    [CLAP.Verb]
    public static void List()
    {
    }

    [CLAP.Verb(IsDefault = true)]
    public static void Open(
        [CLAP.Aliases("c")][CLAP.DefaultValue("TCP")] string ConnectionType,
        [CLAP.Aliases("p")][CLAP.DefaultValue("9000")] string Port,
        [CLAP.Aliases("f")][CLAP.DefaultValue("")] string CertificationFile,
        [CLAP.Aliases("t")][CLAP.DefaultValue(0)] int TCPRelay,
        [CLAP.Aliases("w")][CLAP.DefaultValue(0)] int WatchParentPID
        )
    {
        try
        {
            if (WatchParentPID > 0)
            {
                IO_Tools.Process.AttachToPid(WatchParentPID);
            }
            if (ConnectionType != "TCP")
            {
                throw new Exception("The CTEP library takes terminals over TCP only, not " + ConnectionType);
            }

            RelayService = new TCPRelay(TCPRelay);
            RelayService.DataReceived += (Sender, Args) => HandleRequest(Args.Buffer);

            // The new Implementation instance receives the library's service and terminal
            // callbacks, such as OnServiceError.
            CTEPService = new Service(int.Parse(Port), new Implementation(), null);
            if (!string.IsNullOrEmpty(CertificationFile))
            {
                // The certification file path is split into its full directory and its file name.
                CTEPService.enableCertificationMode(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(CertificationFile)), System.IO.Path.GetFileName(CertificationFile));
            }
            CTEPService.startService();
            Console.WriteLine("PROC 06");

            while (true)
            {
                // End of input (null) is treated like "exit".
                string InputLine = Console.ReadLine() ?? "exit";
                if (InputLine.Equals("exit"))
                {
                    Environment.Exit(0);
                }
                byte[] Request;
                try
                {
                    Request = IO_Tools.Convert.HexStringToBytes(InputLine);
                }
                catch (Exception ExceptionInfo)
                {
                    // An unreadable hex line is answered with SEND 15, and the process then ends.
                    Write("SEND 15 " + ExceptionInfo.Message);
                    Environment.Exit(0);
                    return;
                }
                // SEND 06 only acknowledges the input line; the terminal's answer follows later as
                // a RECV line from Reply.
                Write("SEND 06");
                HandleRequest(Request);
            }
        }
        catch (Exception ExceptionInfo)
        {
            // Any start-up failure is reported as PROC 15 before the process exits.
            Console.WriteLine("PROC 15 " + ExceptionInfo.Message);
            Environment.Exit(0);
        }
    }

    private static void HandleRequest(byte[] Request)
    {
        // The fixed-length tail (terminal id, transaction id, amount) is read from the end, so the
        // code before it may take any number of bytes.
        if (Request.Length < 30 || Request[0] != 0x1B)
        {
            // The 30-byte minimum is ESC, at least one code byte and the 28-byte tail; shorter
            // input or input without ESC gets no answer.
            return;
        }
        var Text = IO_Tools.Convert.BytesToPlainText(Request[^28..]);
        // The code bytes are read big-endian, so 0x06 0x42 gives 0x642.
        var Code = Request[1..^28].Aggregate(0, (Value, Byte) => Value * 256 + Byte);
        var TerminalId = Text[..8];
        var TransactionId = Text[8..18];
        if (!long.TryParse(TransactionId, out var TransactionNumber) || !long.TryParse(Text[18..], out var Cents))
        {
            Reply(Code, TerminalId, null, "2625");
            return;
        }

        // A terminal that is just (re)connecting gets a few seconds.
        Terminal Terminal = null;
        // Polls for the terminal every 100 ms for up to 5 seconds.
        for (var Watch = Stopwatch.StartNew(); Terminal == null && Watch.Elapsed.TotalSeconds < 5; Thread.Sleep(100))
        {
            Terminal = CTEPService.getTerminal(TerminalId);
        }
        if (Terminal == null)
        {
            Reply(Code, TerminalId, null, "1822");
            return;
        }

        switch (Code)
        {
            case 0x642:
            case 0x643:
                // BitConverter uses the machine's byte order; the bytes are passed from index 3
                // down to 0, which puts the most significant byte first on a little-endian
                // machine.
                var Identifier = BitConverter.GetBytes((int)TransactionNumber);
                new SaleTransaction()
                    .setMerchantText(TransactionId)
                    .set(new SaleSystemActionIdentifier(Identifier[3], Identifier[2], Identifier[1], Identifier[0]))
                    .set(new SaleResultDelegate(Result => Reply(Code, TerminalId, Result, Result.error().incidentCode())))
                    .send(Terminal, Code == 0x642 ? SaleAction.Sale : SaleAction.Refund, Cents / 100.0);
                break;
            case 0x644:
                // The running sale answers with its cancellation.
                Terminal.resetTransaction();
                break;
            default:
                Reply(Code, TerminalId, null, "1802");
                break;
        }
    }

    private static void Reply(int Code, string TerminalId, SaleResult Result, string IncidentCode)
    {
        // The request code is echoed as four big-endian bytes, so 0x642 becomes 00 00 06 42.
        var Header = new[] { (byte)(Code >> 24), (byte)(Code >> 16), (byte)(Code >> 8), (byte)Code };
        byte[] Answer;
        if (Result != null && Result.error().code() == CTEPErrorCode.None)
        {
            Answer = IO_Tools.Process.Combine((byte)0x06, Header, TerminalId, Result.merchantText(),
                (byte)0x1D, Result.cardBrandName(), (byte)0x1D, Result.cardBrandIdentifier(),
                (byte)0x1D, Result.clientTicket(), (byte)0x1D, (byte)(Result.signatureRequired() ? 0x01 : 0x00));
        }
        else
        {
            // On failure, the incident code is left-padded with zeros to 4 characters.
            Answer = IO_Tools.Process.Combine((byte)0x21, Header, TerminalId, IncidentCode.PadLeft(4, '0'));
        }
        Write("RECV 06 " + IO_Tools.Convert.BytesToHexString(Answer));
        // The same answer goes to the relay, so a requester on either channel receives it.
        RelayService.Write(Answer);
    }

    private static void Write(string Line)
    {
        // Reply can run from the library's result delegate and from the relay event as well as the
        // input loop, so each console line is written under this lock.
        lock (OutputLock)
        {
            Console.WriteLine(Line);
        }
    }

    public void OnServiceStart()
    {
    }

    public void OnServiceStop()
    {
    }

    public void OnServiceError()
    {
        // Without a listening port nothing can work, so the process ends.
        Write("PROC 15 The CTEP library cannot listen on its port");
        Environment.Exit(0);
    }

    public void OnTerminalConnect(Terminal terminal)
    {
    }

    public void OnTerminalDisconnect(Terminal terminal)
    {
    }
}
