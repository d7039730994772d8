/*
 * Runs the platform windows headless against the platform server fixture: the database sync
 * window, syncs that must run one after another, and the window that awaits an API reply. Every
 * test first registers a device. The constructor sets the app credentials and a SQLite connection
 * that each test instance relies on.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using AvaloniaTools;
using Database.Drivers;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.GUI;
using Platform.GUI.Messages;
using Xunit;
using static Gui.Tests.WindowTests;

namespace Gui.Tests;

/// <summary>The platform windows against the platform stand-in.</summary>
public class PlatformWindowTests : IClassFixture<PlatformServerFixture>
{
	/// <summary>
	/// Static, so every test instance of the class shares one temporary database file and one
	/// connection name.
	/// </summary>
	static readonly string DatabaseFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

	public PlatformWindowTests()
	{
		PlatformAPI.AppCredentials("YOUR_APP_ID", "YOUR_APP_SECRET");
		// xUnit builds a new instance for each test, and this check stops the empty file and the
		// Sqlite connection named after it from being created twice.
		if (!Database.Database.ConnectionExists(Path.GetFileNameWithoutExtension(DatabaseFile)))
		{
			File.WriteAllBytes(DatabaseFile, []);
			new Sqlite(DatabaseFile, Path.GetFileNameWithoutExtension(DatabaseFile));
		}
	}

	/// <summary>
	/// Polls up to 300 times, 50 ms apart (about 15 seconds), running queued UI jobs between tries.
	/// Returns the first value of type T, or throws TimeoutException.
	/// </summary>
	static async Task<T> Until<T>(Func<T?> Value) where T : class
	{
		for (var Tries = 0; Tries < 300; Tries++)
		{
			if (Value() is T Found)
				return Found;
			Dispatcher.UIThread.RunJobs();
			await Task.Delay(50);
		}
		throw new TimeoutException();
	}

	[AvaloniaFact]
	public async Task DatabaseSyncWindowSyncsAndReportsItsStages()
	{
		await PlatformAPI.RegisterDevice("100200", "MOLEN-2024", "Kassa 2");
		var Window = WindowHelper.CreateWindow<DatabaseSyncWindow>();
		var Stages = new List<string>();
		// Every text the CurrentAction block shows is recorded, so stages that are replaced
		// quickly still count.
		Window.FindElement<TextBlock>("CurrentAction").PropertyChanged += (Sender, Args) =>
		{
			if (Args.Property == TextBlock.TextProperty)
				Stages.Add((string)Args.NewValue!);
		};

		await Window.Sync(true).ShowDialog(OpenParent());

		Assert.Contains(Window.FindResource("DatabaseSync_Downloading"), Stages);
		Assert.Contains(Window.FindResource("DatabaseSync_CreateTable")!.ToString()!.Replace("{0}", "Articles"), Stages);
		Assert.Contains(Window.FindResource("DatabaseSync_InsertData")!.ToString()!.Replace("{0}", "Articles"), Stages);
	}

	[AvaloniaFact]
	public async Task SyncsThatWaitedForARunningSyncRunOneAfterTheOther()
	{
		await PlatformAPI.RegisterDevice("100200", "MOLEN-2024", "Kassa 4");
		int Running = 0, Most = 0;
		var Hold = new ManualResetEventSlim();
		// Started records the highest number of syncs inside at once and holds each one until Hold
		// is set; once Hold is set, later syncs pass straight through.
		SyncEvent Started = () => { Most = Math.Max(Most, Interlocked.Increment(ref Running)); Hold.Wait(); };
		SyncEvent Finished = () => Interlocked.Decrement(ref Running);
		DatabaseSync.BeforeSyncStart += Started;
		DatabaseSync.OnSyncFinished += Finished;
		try
		{
			// The first sync is held while two more start on the UI thread and wait for it; the UI
			// thread stays busy until both have seen it end.
			var First = Task.Run(() => DatabaseSynchronisation.SyncDatabase(false));
			// Waits until the first sync is inside, so the other two must find it running.
			SpinWait.SpinUntil(() => Running == 1, 30000);
			var Waiting = new[] { DatabaseSynchronisation.SyncDatabase(false), DatabaseSynchronisation.SyncDatabase(false) };
			Hold.Set();
			// First.Wait and the sleep keep the UI thread busy, so the two waiting syncs only
			// continue after the first has finished. Most stays 1 if they then run one at a time.
			First.Wait();
			Thread.Sleep(500);
			await Task.WhenAll(Waiting);
			Assert.Equal(1, Most);
		}
		finally
		{
			DatabaseSync.BeforeSyncStart -= Started;
			DatabaseSync.OnSyncFinished -= Finished;
		}
	}

	[AvaloniaFact]
	public async Task AwaitAPIWindowGivesTheReplyOrAlertsAndGivesMinusOne()
	{
		await PlatformAPI.RegisterDevice("100200", "MOLEN-2024", "Kassa 3");
		var Parent = OpenParent();

		var Reply = await WindowHelper.CreateWindow<AwaitAPIWindow>().WithRequest("fetchDeviceInformation").ShowDialog<JToken>(Parent);
		Assert.Equal("Kassa 3", (string)Reply["description"]!);

		var Await = WindowHelper.CreateWindow<AwaitAPIWindow>().WithRequest("registerDevice", new APIParameters { "100200", "FOUT", "Kassa 4" });
		var Failed = Await.ShowDialog<JToken>(Parent);
		// The refused registration shows an Alert as the dialog's child window; after OK, the
		// dialog gives -1 instead of a reply.
		var Shown = await Until(() => Await.GetChildWindow() as Alert);
		Assert.Equal("The customer number or the registration code is not valid", Text(Shown, "MessageText"));
		Click(Shown, "OkButton");
		Assert.Equal(-1, (int)await Failed);
	}
}
