using System.Runtime.CompilerServices;

static class Isolation
{
    /// <summary>Each run keeps its settings and data in a fresh temp folder.</summary>
    [ModuleInitializer]
    internal static void FreshHome()
    {
        var home = Directory.CreateTempSubdirectory("worldline-tests-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
    }
}
