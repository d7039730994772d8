/*
 * Checks the IO_TCP and IO_USB helpers as IO_Tools.Process starts them, plus how Process reads a
 * helper's lines. A local TCP listener, a pseudo-terminal and small shell scripts take the place
 * of devices. Start returns a started helper together with a task for the first data it reports.
 * Each test that starts a helper stops it in finally.
 */
using System.Net;
using System.Net.Sockets;
using IO_Tools.ConnectionTypes;
using Xunit;

/// <summary>IO_TCP and IO_USB as IO_Tools.Process starts them for their connection types.</summary>
public class HelperTests
{
    /// <summary>
    /// A read may return fewer bytes than asked, so the loop runs until count bytes have arrived,
    /// with each read limited to 10 seconds.
    /// </summary>
    static async Task<byte[]> Read(Stream stream, int count)
    {
        var bytes = new byte[count];
        for (int read = 0; read < count;)
            read += await stream.ReadAsync(bytes.AsMemory(read)).AsTask().WaitAsync(TimeSpan.FromSeconds(10));
        return bytes;
    }

    static async Task<(IO_Tools.Process, Task<byte[]>)> Start(IConnectionType connection)
    {
        var helper = new IO_Tools.Process { Connection = connection };
        var received = new TaskCompletionSource<byte[]>();
        helper.DataReceived += (s, e) => received.TrySetResult(e.Buffer);
        await helper.Start().WaitAsync(TimeSpan.FromSeconds(20));
        // The 10 second limit on the first received data starts counting when Start returns.
        return (helper, received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task TheTcpHelperPassesBytesBothWaysAndSharesThem()
    {
        // Port 0 lets the system pick a free port for the device listener, and the helper connects
        // to that port.
        var device = new TcpListener(IPAddress.Loopback, 0);
        device.Start();
        var share = IOTestsSetup.FreePort();
        var (helper, received) = await Start(new TCP { Hostname = "127.0.0.1", Port = ((IPEndPoint)device.LocalEndpoint).Port, TCPRelay = share });
        try
        {
            using var deviceSide = await device.AcceptTcpClientAsync();
            var stream = deviceSide.GetStream();
            await helper.WriteBuffer([0x1B, 0x40, 0x41]);
            // The helper's connection is accepted before the write, so the accepted stream
            // receives its bytes.
            Assert.Equal(new byte[] { 0x1B, 0x40, 0x41 }, await Read(stream, 3));

            // A client of the share port writes to the device and gets what the device sends.
            using var client = new TcpClient();
            await client.ConnectAsync(IPAddress.Loopback, share);
            client.GetStream().Write([0x07]);
            Assert.Equal(new byte[] { 0x07 }, await Read(stream, 1));
            stream.Write([0x68, 0x69]);
            // Bytes from the device reach both the helper's DataReceived event and the share
            // client.
            Assert.Equal(new byte[] { 0x68, 0x69 }, await received);
            Assert.Equal(new byte[] { 0x68, 0x69 }, await Read(client.GetStream(), 2));
        }
        finally
        {
            helper.Stop();
            device.Stop();
        }
    }

    [Fact]
    public async Task DeviceDataBeforeTheSendLineIsTheAnswer()
    {
        // The device answers before the helper confirms the write, as IO_RS232's serial thread can.
        var (helper, _) = await Start(new Shell("echo 'PROC 06'; while read line; do echo 'RECV 06 12'; echo 'SEND 06'; done"));
        try
        {
            // The RECV line comes before SEND 06, yet its byte is still returned as the answer to
            // the write.
            Assert.Equal(new byte[] { 0x12 }, await helper.WriteBuffer([0x10, 0x04, 0x01], 1, 1000));
        }
        finally
        {
            helper.Stop();
        }
    }

    [Fact]
    public async Task TheUsbHelperPassesBytesBothWaysOnItsDeviceNode()
    {
        using var pty = new PtyPair();
        using var device = pty.OpenDevice();
        var (helper, received) = await Start(new USB { Device = pty.PosSide });
        try
        {
            await helper.WriteBuffer([0x00, 0x01, 0x02]);
            Assert.Equal(new byte[] { 0x00, 0x01, 0x02 }, await Read(device, 3));
            device.Write([0x00, 0x42]);
            device.Flush();
            Assert.Equal(new byte[] { 0x00, 0x42 }, await received);
        }
        finally
        {
            helper.Stop();
        }
    }

    [Fact]
    public void AMissingDeviceIsReportedWithProc15()
    {
        // Nothing listens on the free port and the device node does not exist, so both helpers
        // print a PROC 15 line.
        Assert.StartsWith("PROC 15", Suite.Run(Path.Combine(Suite.Bin, "IO_TCP"), "-h=127.0.0.1", $"-p={IOTestsSetup.FreePort()}", "-t=0"));
        Assert.StartsWith("PROC 15", Suite.Run(Path.Combine(Suite.Bin, "IO_USB"), "-d=/dev/hidraw-missing", "-t=0"));
    }

    /// <summary>
    /// A connection type whose process is sh running the given script, so a test can play the
    /// helper's side of the line protocol.
    /// </summary>
    sealed class Shell(string script) : IConnectionType
    {
        public System.Collections.IEnumerable GetDevices() => Array.Empty<object>();
        public string GetIdentifier() => "shell";
        public System.Diagnostics.ProcessStartInfo GetProcess() => new("sh", ["-c", script]);
    }

    [Fact]
    public async Task AHelperWritingErrorsIsRestartedOnce()
    {
        // Each start appends a line to this file, so its line count tells the script which start
        // it is.
        var starts = Path.GetTempFileName();
        // The first helper answers a write with two lines on standard error and waits to be killed.
        var helper = new IO_Tools.Process { Connection = new Shell($"echo >> {starts}; echo 'PROC 06'; read l; " +
            $"if [ $(wc -l < {starts}) = 1 ]; then echo a >&2; echo b >&2; exec sleep 60; fi; exec cat") };
        var states = new List<IO_Tools.SubprocessState>();
        var restarted = new TaskCompletionSource();
        // States are recorded under a lock because StateChange can fire from another thread. The
        // source completes at the second Started.
        helper.StateChange += (_, e) =>
        {
            lock (states) states.Add(e.State);
            if (e.State == IO_Tools.SubprocessState.Started && states.Count > 2) restarted.TrySetResult();
        };
        await helper.Start().WaitAsync(TimeSpan.FromSeconds(20));
        try
        {
            // Not awaited, because the first helper never answers this write.
            _ = helper.WriteBuffer([0x41]);
            await restarted.Task.WaitAsync(TimeSpan.FromSeconds(30));
            // The extra second lets any further restart show up before the states are checked.
            await Task.Delay(1000);
            lock (states) Assert.Equal([IO_Tools.SubprocessState.Starting, IO_Tools.SubprocessState.Started, IO_Tools.SubprocessState.Crashed,
                IO_Tools.SubprocessState.Starting, IO_Tools.SubprocessState.Started], states);
            // Two lines in the file mean the helper was started exactly twice.
            Assert.Equal(2, File.ReadAllLines(starts).Length);
        }
        finally
        {
            helper.Stop();
        }
    }
}
