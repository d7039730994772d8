using System.Diagnostics;

/// <summary>Paths of the built suite and small process helpers the tests share.</summary>
public static class Suite
{
    public static readonly string Root = FindRoot();
    public static readonly string Bin = Path.Combine(Root, "bin");

    static Suite()
    {
        // The till starts its helper programs by name; the tests find them the same way.
        var path = Environment.GetEnvironmentVariable("PATH") ?? "";
        if (!path.Split(':').Contains(Bin))
            Environment.SetEnvironmentVariable("PATH", Bin + ":" + path);
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Frontoffice.sln")))
            dir = dir.Parent;
        return dir?.FullName ?? throw new InvalidOperationException("Frontoffice.sln not found");
    }

    /// <summary>Runs a program to its end and returns what it wrote to standard output.</summary>
    public static string Run(string file, params string[] args)
    {
        var info = new ProcessStartInfo(file) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args) info.ArgumentList.Add(arg);
        using var process = Process.Start(info)!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit(30000);
        return output;
    }
}

/// <summary>A socat pseudo-terminal pair: the till opens PosSide, the fake device DeviceSide.</summary>
public sealed class PtyPair : IDisposable
{
    readonly Process socat;
    public string DeviceSide { get; }
    public string PosSide { get; }

    public PtyPair()
    {
        var id = Guid.NewGuid().ToString("N")[..8];
        DeviceSide = $"/tmp/dev-{id}";
        PosSide = $"/tmp/pos-{id}";
        socat = Process.Start(new ProcessStartInfo("socat",
            $"pty,raw,echo=0,link={DeviceSide} pty,raw,echo=0,link={PosSide}"))!;
        for (int i = 0; i < 50 && !(File.Exists(DeviceSide) && File.Exists(PosSide)); i++)
            Thread.Sleep(100);
    }

    /// <summary>Opens the device side for reading and writing.</summary>
    public FileStream OpenDevice() => new(DeviceSide, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);

    public void Dispose()
    {
        try { socat.Kill(); socat.WaitForExit(); } catch (InvalidOperationException) { }
    }
}
