/*
 * Exercises the platform client end to end against the PlatformServerFixture, whose state folder
 * holds the device list and the table rows as JSON files that the tests edit between calls. A
 * module initializer points XDG_CONFIG_HOME at a fresh temporary folder before any test runs, so
 * the registration the client stores lands there. Each test registers a device with app
 * credentials, then either syncs a new, empty SQLite file or reads the stored registration back.
 * The tests share the fixture and the client's static state, so they run one after another.
 */
using System.Runtime.CompilerServices;
using CheckoutCore;
using CheckoutCore.DAO;
using Database;
using Database.Drivers;
using Newtonsoft.Json.Linq;
using Platform;
using Xunit;

// The platform client keeps its state in static fields and in the process's data folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class PlatformTestsSetup
{
    /// <summary>
    /// A module initializer runs once when the test assembly loads, before any test touches
    /// PlatformAPI, so the variable is already set at the client's first folder lookup.
    /// </summary>
    [ModuleInitializer]
    internal static void FreshDataFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "platform-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // On Linux and macOS, .NET resolves SpecialFolder.ApplicationData from XDG_CONFIG_HOME,
        // which is where the Device.json read in RegistrationIsStoredAndReadBackWithoutModules
        // ends up.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
    }
}

public class PlatformTests(PlatformServerFixture server) : IClassFixture<PlatformServerFixture>
{
    /// <summary>
    /// Awaited so the device token is stored before the caller syncs or reads it; the description
    /// tells the tests' devices apart.
    /// </summary>
    static async Task Register(string description)
    {
        PlatformAPI.AppCredentials("YOUR_APP_ID", "YOUR_APP_SECRET");
        await PlatformAPI.RegisterDevice("100200", "MOLEN-2024", description);
    }

    static Sqlite EmptyDatabase()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        // A zero-byte file with a GUID name gives each test its own database with no tables, which
        // DatabasePopulated reports as false.
        File.WriteAllBytes(file, []);
        return new Sqlite(file, Path.GetFileNameWithoutExtension(file));
    }

    [Fact]
    public async Task SyncFillsAnEmptyDatabaseAndBringsLaterChanges()
    {
        await Register("Kassa 1");
        var db = EmptyDatabase();
        Assert.False(DatabaseSync.DatabasePopulated(db));

        await DatabaseSync.Sync(true, db);
        Assert.True(db.TableExists("POSConfigurationsButtons"));
        Assert.Equal(9, db.Query("SELECT COUNT(*) AS `n` FROM `Articles`").Fetch().GetInt("n"));
        // A barcode reaches its article through ArticlesIdentifiers, joined on the article id.
        Assert.Equal("Boerenbrood wit", db.Query("SELECT * FROM `Articles` JOIN `ArticlesIdentifiers` ON `identifier_articleId` = `article_articleId` WHERE `identifier_identifier` = ?", new QueryParams { "5412345000013" }).Fetch().GetString("article_description"));
        Assert.True(DatabaseSync.DatabasePopulated(db));
        // The first sync's timestamp is kept, because it is reused below as the revised row's
        // revision timestamp.
        var lastSync = DatabaseSync.GetLastSyncTimestamp();
        Assert.NotEqual("1970-01-01 01:00:00", lastSync);
        Assert.Equal(1, (int)PlatformAPI.Settings["locationInformation"]["currencyId"]);
        // The login list holds the accounts whose rights open the app identifier the platform handed
        // out (Database.Default() is a database synced by this class).
        Assert.Equal(["Marie Peeters", "Tom Janssens"], Accounts.FetchAccounts().FetchAll<AccountsDAO>().Select(Account => Account.account_display));

        // The platform revises an article after that sync; the next sync brings it.
        var file = Path.Combine(server.StateFolder, "tables", "Articles.json");
        // Row index 1 is the article with id 2, which is the row the query at the end reads back.
        var rows = JArray.Parse(File.ReadAllText(file));
        rows[1]["article_description"] = "Croissant roomboter";
        rows[1]["article_revisionTimestamp"] = lastSync;
        File.WriteAllText(file, rows.ToString());
        // Passing false asks for a non-forced sync, so the new description proves that changes
        // stamped at the last sync timestamp are fetched.
        await DatabaseSync.Sync(false, db);
        Assert.Equal("Croissant roomboter", db.Query("SELECT * FROM `Articles` WHERE `article_articleId` = ?", new QueryParams { 2 }).Fetch().GetString("article_description"));
    }

    [Fact]
    public async Task AFailedSyncSurfacesAndRollsBackItsTransaction()
    {
        await Register("Kassa 2");
        var db = EmptyDatabase();
        // With devices.json gone, the fixture no longer knows the token, and the sync fails with
        // DEVICE_UNKNOWN.
        File.Delete(Path.Combine(server.StateFolder, "devices.json"));
        var error = await Assert.ThrowsAsync<PlatformException>(() => DatabaseSync.Sync(true, db));
        Assert.Equal("DEVICE_UNKNOWN", error.Code);
        Assert.False(PlatformAPI.DeviceConfigurated(true));

        // A transaction left open would make this forced sync fail on its BEGIN.
        await Register("Kassa 2");
        await DatabaseSync.Sync(true, db);
        Assert.True(DatabaseSync.DatabasePopulated(db));
    }

    [Fact]
    public async Task AnErrorReplyRaisesPlatformExceptionWithItsMessage()
    {
        PlatformAPI.AppCredentials("YOUR_APP_ID", "YOUR_APP_SECRET");
        var error = await Assert.ThrowsAsync<PlatformException>(() => PlatformAPI.RegisterDevice("100200", "WRONG-CODE", "Kassa"));
        Assert.Equal("The customer number or the registration code is not valid", error.Message);
        Assert.Equal("REGISTRATION_INVALID", error.Code);
    }

    [Fact]
    public async Task RegistrationIsStoredAndReadBackWithoutModules()
    {
        await Register("Kassa 3");
        // The registration is written to Device.json under the application's own folder, and the
        // stored token must match the one the client holds in memory.
        var stored = JObject.Parse(File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDomain.CurrentDomain.FriendlyName, "Device.json")));
        Assert.Equal(PlatformAPI.DeviceToken(), (string)stored["deviceToken"]);
        await PlatformAPI.UpdateDeviceDescription("Kassa bakkerij");

        Assert.True(PlatformAPI.DeviceConfigurated(true));
        Assert.Equal("Kassa bakkerij", PlatformAPI.DeviceDescription());
        Assert.Equal("100200", PlatformAPI.CustomerNumber());
        Assert.Equal("FRONTOFFICE", PlatformAPI.AppIdentifier());
        // The fixture grants no modules, so both checks come back false.
        Assert.False(PlatformAPI.ModuleAvailable("Horeca"));
        Assert.False(PlatformAPI.ModuleAvailable("CashKeeper"));
    }
}
