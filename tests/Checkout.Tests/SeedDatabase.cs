using CheckoutCore;
using Database.Drivers;
using Platform;
using Xunit;

// The till's registries, the platform client and Database.Default() are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The till's database as the till gets it: this device registered at the platform stand-in and
/// its tables synced into a fresh Sqlite file, the first connection of the process.
/// </summary>
public sealed class SeedDatabase : IDisposable
{
    readonly PlatformServerFixture Server = new();

    public SeedDatabase()
    {
        PlatformAPI.AppCredentials("YOUR_APP_ID", "YOUR_APP_SECRET");
        PlatformAPI.RegisterDevice("100200", "MOLEN-2024", "Kassa 1").Wait();
        var File = Path.Combine(Path.GetTempPath(), "checkout-" + Guid.NewGuid().ToString("N") + ".db");
        System.IO.File.WriteAllBytes(File, []);
        DatabaseSync.Sync(true, new Sqlite(File, Path.GetFileNameWithoutExtension(File))).Wait();
        Currencies.LoadCurrencies();
        Currencies.SetDefaultCurrencyID(1);
    }

    /// <summary>A file the platform stand-in serves from its seed (e.g. a PNG image).</summary>
    public string SeedFile(string Extension) => Directory.GetFiles(Path.Combine(Server.StateFolder, "cdn"), "*." + Extension).First();

    public void Dispose() => Server.Dispose();
}

[CollectionDefinition("Seed")]
public class SeedCollection : ICollectionFixture<SeedDatabase> { }
