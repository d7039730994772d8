/*
 * Drives the IO_RS232 helper over a pseudo-terminal pair, with the till end given as the serial
 * port and the test playing the device on the other end. The first test goes through
 * IO_Tools.Process and relays bytes each way. The second starts the helper by hand to read its
 * line protocol on standard input and output.
 */
using IO_Tools.ConnectionTypes;
using Xunit;

/// <summary>IO_RS232 started by IO_Tools.Process through the RS232 connection type, as a driver does.</summary>
public class RS232HelperTests
{
    [Fact]
    public async Task RelaysLinesBothWaysOnAPseudoTerminal()
    {
        _ = Suite.Bin;
        using var pty = new PtyPair();
        using var device = pty.OpenDevice();
        var helper = new IO_Tools.Process { Connection = new RS232 { Port = pty.PosSide } };
        var received = new TaskCompletionSource<byte[]>();
        helper.DataReceived += (s, e) => received.TrySetResult(e.Buffer);
        await helper.Start().WaitAsync(TimeSpan.FromSeconds(20));
        try
        {
            await helper.WriteBuffer([0x1B, 0x40, 0x41]);
            var bytes = new byte[3];
            int read = 0;
            // A read may return fewer bytes than asked, so the loop keeps reading until all three
            // have arrived.
            while (read < 3)
                read += await device.ReadAsync(bytes.AsMemory(read)).AsTask().WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(new byte[] { 0x1B, 0x40, 0x41 }, bytes);

            device.Write([0x68, 0x69]);
            device.Flush();
            Assert.Equal(new byte[] { 0x68, 0x69 }, await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }
        finally
        {
            helper.Stop();
        }
    }

    [Fact]
    public void ReportsSendReceiveAndFailuresOnItsOwnLines()
    {
        using var pty = new PtyPair();
        var info = new RS232 { Port = pty.PosSide }.GetProcess();
        info.FileName = Path.Combine(Suite.Bin, "IO_RS232");
        info.RedirectStandardInput = info.RedirectStandardOutput = true;
        using var process = System.Diagnostics.Process.Start(info)!;
        // After opening the port the helper prints PROC 06. Each hex line it sends is answered
        // with SEND 06, and an unreadable line gets a SEND 15 line, after which the helper exits
        // within ten seconds.
        Assert.Equal("PROC 06", process.StandardOutput.ReadLine());
        process.StandardInput.WriteLine("41 42");
        Assert.Equal("SEND 06", process.StandardOutput.ReadLine());
        process.StandardInput.WriteLine("zz");
        Assert.StartsWith("SEND 15", process.StandardOutput.ReadLine());
        Assert.True(process.WaitForExit(10000));

        // A port that does not exist and an argument the helper cannot use both end with a PROC 15
        // line.
        Assert.StartsWith("PROC 15", Suite.Run(Path.Combine(Suite.Bin, "IO_RS232"), "-p=/dev/no-such-port"));
        Assert.StartsWith("PROC 15", Suite.Run(Path.Combine(Suite.Bin, "IO_RS232"), "open"));
    }
}
