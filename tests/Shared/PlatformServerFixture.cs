using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Runs the built platform stand-in (bin/PlatformServer.dll, built through a project reference
/// with ReferenceOutputAssembly="false") on a free 127.0.0.1 port with a fresh state folder, and
/// points PLATFORM_API_URL at it. Use it as a class or collection fixture.
/// </summary>
public sealed class PlatformServerFixture : IDisposable
{
    readonly Process server;
    public string Url { get; }
    /// <summary>The server's state folder: a copy of its seed that a test may change.</summary>
    public string StateFolder { get; } = Path.Combine(Path.GetTempPath(), "platform-" + Guid.NewGuid().ToString("N"));

    public PlatformServerFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}/";
        var info = new ProcessStartInfo("dotnet") { UseShellExecute = false };
        foreach (var arg in new[] { Path.Combine(Suite.Bin, "PlatformServer.dll"), "--urls", Url.TrimEnd('/'), "--state", StateFolder })
            info.ArgumentList.Add(arg);
        info.Environment["Logging__LogLevel__Default"] = "Warning";
        server = Process.Start(info)!;
        for (var tries = 0; ; tries++)
        {
            try { using var client = new TcpClient("127.0.0.1", port); break; }
            catch (SocketException) when (tries < 200 && !server.HasExited) { Thread.Sleep(100); }
        }
        Environment.SetEnvironmentVariable("PLATFORM_API_URL", Url);
    }

    public void Dispose()
    {
        try { server.Kill(true); server.WaitForExit(); } catch (InvalidOperationException) { }
        try { Directory.Delete(StateFolder, true); } catch (IOException) { }
    }
}
