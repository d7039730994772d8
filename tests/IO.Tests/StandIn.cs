using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

static class IOTestsSetup
{
    /// <summary>A fresh settings folder and spool directory for this test run.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        var root = Directory.CreateTempSubdirectory("io-tests-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(root, "config")).FullName);
        Environment.SetEnvironmentVariable("WINSPOOL_DIR", Directory.CreateDirectory(Path.Combine(root, "spool")).FullName);
        _ = Suite.Bin;
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>A device stand-in of stubs/Devices on a pty's device side or on tcp:0.</summary>
sealed class StandIn : IDisposable
{
    readonly Process process;
    public int Port { get; }

    public StandIn(string script, string where)
    {
        var info = new ProcessStartInfo("python3") { RedirectStandardInput = true, RedirectStandardOutput = true };
        info.ArgumentList.Add(Path.Combine(Suite.Root, "stubs", "Devices", script));
        info.ArgumentList.Add(where);
        process = Process.Start(info)!;
        var ready = WaitFor(line => line.StartsWith("ready"));
        Port = ready.Length > 6 ? int.Parse(ready[6..]) : 0;
    }

    /// <summary>What the person at the device does, typed on its standard input.</summary>
    public void Type(string line)
    {
        process.StandardInput.WriteLine(line);
        process.StandardInput.Flush();
    }

    /// <summary>Reads the stand-in's report lines until one matches (10 s at most).</summary>
    public string WaitFor(Func<string, bool> match)
    {
        var found = Task.Run(() =>
        {
            string? line;
            while ((line = process.StandardOutput.ReadLine()) != null)
                if (match(line)) return line;
            return "";
        });
        return found.Wait(10000) ? found.Result : throw new TimeoutException("stand-in did not report");
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}
