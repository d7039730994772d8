/*
 * Runs the IO_Printing helper as a child process, started the way the Printing connection type
 * prepares it, and checks what the helper writes into printers that are folders under
 * WINSPOOL_DIR. The helper speaks a line protocol: its first output line is PROC 06, it takes one
 * line of hex bytes per job, answers each line with SEND 06 or with SEND 15 and a message, and
 * stops at end of input. Each job becomes one file in the printer's folder, and Jobs reads those
 * files back. The last two tests feed the helper through a TCP relay port and through the EscPos
 * driver instead of standard input.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using IO_Drivers.Interfaces;
using IO_Drivers.ReceiptPrinters;
using IO_Tools.ConnectionTypes;
using Xunit;

static class PrintingTestsSetup
{
    /// <summary>A fresh settings folder and spool directory for this test run.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        // CreateTempSubdirectory gives each run a new folder; the helper process inherits these
        // variables, which is how it finds the same spool folder as the test.
        var root = Directory.CreateTempSubdirectory("printing-tests-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(root, "config")).FullName);
        Environment.SetEnvironmentVariable("WINSPOOL_DIR", Directory.CreateDirectory(Path.Combine(root, "spool")).FullName);
    }
}

/// <summary>IO_Printing as the Printing connection type starts it, printing into the spooler stand-in.</summary>
public class PrintingHelperTests
{
    /// <summary>
    /// The initializer has already set the variable, so it is never null here.
    /// </summary>
    static readonly string Spool = Environment.GetEnvironmentVariable("WINSPOOL_DIR")!;

    /// <summary>
    /// Eight hex characters of a GUID give each test a printer folder of its own.
    /// </summary>
    static string NewPrinter() =>
        Directory.CreateDirectory(Path.Combine(Spool, "Printer " + Guid.NewGuid().ToString("N")[..8])).FullName;

    /// <summary>
    /// The paths are sorted, and the expected arrays in the tests rely on that order matching the
    /// order in which the jobs were printed.
    /// </summary>
    static byte[][] Jobs(string printer) =>
        Directory.GetFiles(printer).Order().Select(File.ReadAllBytes).ToArray();

    /// <summary>
    /// GetProcess supplies the start info for the connection's settings, and only the executable is
    /// replaced with the built helper; reading PROC 06 waits until the helper is ready for input.
    /// </summary>
    static Process Open(Printing connection)
    {
        var info = connection.GetProcess();
        info.FileName = Path.Combine(Suite.Bin, "IO_Printing");
        info.RedirectStandardInput = info.RedirectStandardOutput = true;
        var process = Process.Start(info)!;
        Assert.Equal("PROC 06", process.StandardOutput.ReadLine());
        return process;
    }

    [Fact]
    public void ListsTheSpoolFoldersAsPrinters()
    {
        NewPrinter();
        NewPrinter();
        // A plain file among the folders must not be listed as a printer.
        File.WriteAllText(Path.Combine(Spool, "not-a-printer"), "");
        // Sorted ordinally, so GetDevices must return the folder names in that same order.
        var expected = Directory.GetDirectories(Spool).Select(Path.GetFileName).Order(StringComparer.Ordinal);
        var listed = new Printing().GetDevices().Cast<ConnectionDevice>().Select(device => device.Value);
        Assert.Equal(expected, listed);
    }

    [Fact]
    public void PrintsEachLineAsOneRawJobAndEndsAtEndOfInput()
    {
        var printer = NewPrinter();
        using var process = Open(new Printing { Printer = Path.GetFileName(printer) });
        process.StandardInput.WriteLine("1B 40 41 42 0A");
        Assert.Equal("SEND 06", process.StandardOutput.ReadLine());
        // Every byte value reaches the printer as it is, also NUL and those of 0x80 and above.
        process.StandardInput.WriteLine("1D5600 80 FF 0A");
        Assert.Equal("SEND 06", process.StandardOutput.ReadLine());
        // Closing standard input is the end of input: the helper must exit without writing any
        // further line.
        process.StandardInput.Close();
        Assert.True(process.WaitForExit(10000));
        Assert.Equal("", process.StandardOutput.ReadToEnd());
        Assert.Equal(new[] { new byte[] { 0x1B, 0x40, 0x41, 0x42, 0x0A }, new byte[] { 0x1D, 0x56, 0x00, 0x80, 0xFF, 0x0A } }, Jobs(printer));
    }

    [Fact]
    public void AnUnknownPrinterFailsTheWriteAndEndsTheHelper()
    {
        using var process = Open(new Printing { Printer = "No such printer" });
        process.StandardInput.WriteLine("41");
        // A printer folder that does not exist fails the job with SEND 15, ends the helper, and
        // leaves no folder behind.
        Assert.Equal("SEND 15 The printer No such printer did not take the job", process.StandardOutput.ReadLine());
        Assert.True(process.WaitForExit(10000));
        Assert.False(Directory.Exists(Path.Combine(Spool, "No such printer")));
    }

    [Fact]
    public async Task PrintsWhatAShareClientSends()
    {
        var printer = NewPrinter();
        // Binding port 0 lets the system choose a free port, and the listener is stopped so the
        // helper can listen on that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var process = Open(new Printing { Printer = Path.GetFileName(printer), TCPRelay = port });
        try
        {
            using var client = new TcpClient();
            // The helper may not be listening yet: connecting is retried every 100 ms, and once i
            // reaches 50 the filter no longer matches, so the SocketException propagates.
            for (int i = 0; !client.Connected; i++)
            {
                try { await client.ConnectAsync(IPAddress.Loopback, port); }
                catch (SocketException) when (i < 50) { await Task.Delay(100); }
            }
            await client.GetStream().WriteAsync(new byte[] { 0x1B, 0x40, 0xC3, 0x0A });
            // The job arrives asynchronously, so the folder is polled for up to about 10 seconds.
            for (int i = 0; i < 100 && Jobs(printer).Length == 0; i++)
                await Task.Delay(100);
            Assert.Equal(new[] { new byte[] { 0x1B, 0x40, 0xC3, 0x0A } }, Jobs(printer));
            // A client that disconnects is closed in turn.
            var stream = client.GetStream();
            // Shutting down the send side makes the helper see end of stream; a read returning 0
            // shows that it closed the connection, and WaitAsync bounds the wait.
            client.Client.Shutdown(SocketShutdown.Send);
            Assert.Equal(0, await stream.ReadAsync(new byte[1]).AsTask().WaitAsync(TimeSpan.FromSeconds(10)));
        }
        finally
        {
            // The relay keeps the helper running, so it is killed whatever the outcome.
            process.Kill();
        }
    }

    [Fact]
    public async Task TheReceiptPrinterDriverPrintsAReceiptThroughThePrintingConnection()
    {
        var printer = NewPrinter();
        var driver = new EscPos { Connection = new Printing { Printer = Path.GetFileName(printer) } };
        await driver.Start().WaitAsync(TimeSpan.FromSeconds(20));
        try
        {
            driver.Reset();
            driver.Align(ReceiptTextAlign.CENTER);
            driver.Text("Total \u20AC 2,50\n");
            driver.Cut();
            // Everything the calls above queued reaches the printer as one job, as the single
            // expected array shows.
            driver.Write();
            for (int i = 0; i < 100 && Jobs(printer).Length == 0; i++)
                await Task.Delay(100);
            // The euro sign is 0xD5 in the printer's code page 858.
            Assert.Equal(new[] { new byte[] { 0x1B, 0x40, 0x1B, 0x74, 19, 0x1B, 0x61, 1,
                0x54, 0x6F, 0x74, 0x61, 0x6C, 0x20, 0xD5, 0x20, 0x32, 0x2C, 0x35, 0x30, 0x0A, 0x1D, 0x56, 0x41, 3 } }, Jobs(printer));
        }
        finally
        {
            driver.Stop();
        }
    }
}
