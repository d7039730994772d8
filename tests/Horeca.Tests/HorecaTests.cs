/*
 * Drives the Horeca settings windows headless against a host fixture that answers UDP discovery
 * and TCP requests on fixed local ports, alongside a platform server fixture. Discover works the
 * way the settings window does: it broadcasts a request, takes the first reply and turns it into
 * host details for the windows. Each test first sets the host's registered state, because
 * discovery replies and request results depend on it. Tests run one at a time and share one
 * broadcast connection, so event handlers are removed again once they are done with.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaTools;
using HorecaClient;
using HorecaClient.GUI;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.GUI.Messages;
using Xunit;

// The windows run in the till's own application (App.axaml with all its includes), headless.
[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(Frontoffice.App))]
// The client's ports are fixed (UDP 6001 and 5091, TCP 5092): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Horeca.Tests;

/// <summary>The Horeca panel of the till's settings, driven through its windows as SettingsWindow opens them.</summary>
public class HorecaTests(HorecaHostFixture Host, PlatformServerFixture Server) : IClassFixture<HorecaHostFixture>, IClassFixture<PlatformServerFixture>
{
	/// <summary>
	/// Runs before any test, ahead of any code that reads the config folder or the broadcast
	/// address.
	/// </summary>
	[ModuleInitializer]
	internal static void FreshConfigFolder()
	{
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("horeca-tests").FullName);
		// Discovery goes to the host stand-in on this machine, nowhere else.
		Environment.SetEnvironmentVariable("UDP_BROADCAST_ADDRESS", "127.0.0.1");
	}

	/// <summary>As SettingsWindow.DiscoverHorecaHosts: a HostDiscoveryRequest, then the first HostDiscovery reply.</summary>
	static async Task<HorecaHostDetails> Discover()
	{
		// The first reply completes the source, and TrySetResult ignores any replies after it.
		var Found = new TaskCompletionSource<HostDiscoveryArgs>();
		HorecaHostDiscovery Handler = (Sender, Args) => Found.TrySetResult(Args);
		var Events = HorecaHostConnection.GetHostBroadcastConnection();
		Events.OnHostDiscovery += Handler;
		// The handler is attached before the request goes out, so a quick reply is not missed.
		Events.FireEvent("HostDiscoveryRequest", EventArgs.Empty);
		// Waits at most 5 seconds for a reply and always removes the handler, so later discoveries
		// do not carry it along.
		try { return HorecaHostDetails.FromEventArgs(await Found.Task.WaitAsync(TimeSpan.FromSeconds(5))); }
		finally { Events.OnHostDiscovery -= Handler; }
	}

	static WindowHelper OpenParent()
	{
		var Parent = new WindowHelper();
		Parent.Show();
		return Parent;
	}

	static void Click(Button Button)
	{
		Button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
		Dispatcher.UIThread.RunJobs();
	}

	/// <summary>
	/// Polls up to 200 times, 50 ms apart, running UI jobs between tries, and fails the test after
	/// about 10 seconds.
	/// </summary>
	static async Task Until(Func<bool> Condition)
	{
		for (var Tries = 0; !Condition(); Tries++)
		{
			Assert.True(Tries < 200, "timed out");
			await Task.Delay(50);
			Dispatcher.UIThread.RunJobs();
		}
	}

	[AvaloniaFact]
	public async Task DiscoveryFindsTheHostAndRegisteringStoresTheTillThere()
	{
		PlatformAPI.AppCredentials("YOUR_APP_ID", "YOUR_APP_SECRET");
		// The till needs a platform device token before a host can store it.
		await PlatformAPI.RegisterDevice("100200", "MOLEN-2024", "Kassa 1");
		Host.Registered(false);
		var Found = await Discover();
		Assert.Equal(("127.0.0.1", false, (string)Host.State["description"]!), (Found.IPAddress, Found.Registered, Found.Description));

		var Register = WindowHelper.CreateWindow<RegisterHorecaHostWindow>().ForHost(Found);
		var Result = Register.ShowDialog<string>(OpenParent());
		Register.FindElement<TextBox>("DeviceDescription").Text = "Kassa bar";
		// Submits the form with the first button found in the window's visual tree.
		Click(Register.GetVisualDescendants().OfType<Button>().First());

		Assert.Equal("Kassa bar", await Result.WaitAsync(TimeSpan.FromSeconds(10)));
		var Device = Host.State["devices"]![0]!;
		// The host has stored the till with the customer number, the device token from the
		// platform and the new description. A second discovery then reports the till as
		// registered.
		Assert.Equal(("100200", PlatformAPI.DeviceToken(), "Kassa bar"), ((string)Device["customerNumber"]!, (string)Device["token"]!, (string)Device["description"]!));
		Assert.True((await Discover()).Registered);
	}

	[AvaloniaFact]
	public async Task DetailsShowTheHostAndAnUpdatedDescriptionIsKept()
	{
		Host.Registered(true);
		// State is read, changed and written back through the setter, so the fixture replies with
		// the new description and last sync time.
		var State = Host.State;
		State["description"] = "Horeca host";
		State["lastDatabaseSync"] = "2024-03-05 14:30:15";
		Host.State = State;
		var Details = WindowHelper.CreateWindow<HorecaHostDetailsWindow>().ForHost(await Discover());
		var Result = Details.ShowDialog<bool>(OpenParent());
		// The details arrive after the window opens, and a filled IP address field shows they have
		// arrived.
		await Until(() => Details.FindElement<TextBox>("HostIPAddress").Text != null);

		Assert.Equal("Horeca host", Details.FindElement<TextBox>("HostDescription").Text);
		Assert.Equal((string)State["physicalAddress"]!, Details.FindElement<TextBox>("HostPhysicalAddress").Text);
		Assert.Contains("14:30:15", Details.FindElement<TextBlock>("LastSyncText").Text);

		// A '|' inside a UDP message's JSON stays in it.
		Details.FindElement<TextBox>("HostDescription").Text = "Bar | boven";
		Click(Details.FindElement<Button>("SaveButton"));
		Assert.True(await Result.WaitAsync(TimeSpan.FromSeconds(10)));
		Assert.Equal("Bar | boven", (await Discover()).Description);
	}

	[AvaloniaFact]
	public async Task AHostDatabaseSyncReportsItsStagesAndEnds()
	{
		Host.Registered(true);
		var Stages = new List<HorecaHostDatabaseSyncEventArgs>();
		// Stage events can come from a thread other than the test's, so the list is locked on
		// every use.
		HorecaHostDatabaseSync Handler = (Sender, Args) => { lock (Stages) Stages.Add(Args); };
		HorecaHostConnection.GetHostBroadcastConnection().OnHostDatabaseSync += Handler;
		var Details = WindowHelper.CreateWindow<HorecaHostDetailsWindow>().ForHost(await Discover());
		_ = Details.ShowDialog<bool>(OpenParent());
		var LastSync = Details.FindElement<TextBlock>("LastSyncText");
		await Until(() => LastSync.Text != null);
		var Before = LastSync.Text;

		Click(Details.FindElement<Button>("SyncButton"));
		// The sync counts as done when no child window is open, the last sync text differs from
		// before, and a Complete stage has arrived.
		await Until(() => { lock (Stages) return Details.GetChildWindow() == null && LastSync.Text != Before && Stages.Any(Stage => Stage.Progress == DatabaseSyncProgress.Complete); });
		HorecaHostConnection.GetHostBroadcastConnection().OnHostDatabaseSync -= Handler;

		// Repeated stages collapse to one each, and they must come in the order download, create
		// table, insert data, complete.
		Assert.Equal([DatabaseSyncProgress.Download, DatabaseSyncProgress.CreateTable, DatabaseSyncProgress.InsertData, DatabaseSyncProgress.Complete], Stages.Select(Stage => Stage.Progress).Distinct());
		// Among the insert stages, one reports the Articles table at 9 percent.
		Assert.Contains(Stages, Stage => Stage.Progress == DatabaseSyncProgress.InsertData && Stage.Table == "Articles" && Stage.Percentage == 9);
	}

	[AvaloniaFact]
	public async Task AHostErrorReplyShowsAsAnAlert()
	{
		Host.Registered(false);
		var Found = await Discover();
		var Details = WindowHelper.CreateWindow<HorecaHostDetailsWindow>().ForHost(Found);
		_ = Details.ShowDialog<bool>(OpenParent());
		// With the till unregistered, the host's error reply shows as an Alert over the details
		// window, with the message in ExceptionText.
		await Until(() => Details.GetChildWindow() is Alert);
		Assert.Equal("This device is not registered with the host", Details.GetChildWindow().FindElement<TextBlock>("ExceptionText").Text);

		var Await = WindowHelper.CreateWindow<AwaitHostWindow>().WithRequest(Found, "HorecaHost/Application/HostDetails", HostRequestMethod.POST);
		var Reply = Await.ShowDialog<JToken>(OpenParent());
		await Until(() => Await.GetChildWindow() is Alert);
		Click(Await.GetChildWindow().FindElement<Button>("OkButton"));
		// After OK on the Alert, the awaiting window gives -1.
		Assert.Equal(-1, (int)await Reply.WaitAsync(TimeSpan.FromSeconds(5)));
	}

	[AvaloniaFact]
	public async Task ASilentHostIsGivenUpOnTimeoutOrCancel()
	{
		var Silent = new TcpListener(IPAddress.Parse("127.0.0.2"), 5092);
		Silent.Start();
		var Quiet = new HorecaHostDetails { IPAddress = "127.0.0.2" };
		// With 1 as its last argument, the request ends in TaskCanceledException well inside the 5
		// second limit.
		await Assert.ThrowsAsync<TaskCanceledException>(() => ((Task)HorecaHostConnection.HostRequest(Quiet, "HorecaHost/Application/HostDetails", HostRequestMethod.POST, 1)).WaitAsync(TimeSpan.FromSeconds(5)));

		var Await = WindowHelper.CreateWindow<AwaitHostWindow>().WithRequest(Quiet, "HorecaHost/Application/HostDetails", HostRequestMethod.POST);
		var Reply = Await.ShowDialog<JToken>(OpenParent());
		// Cancel ends the wait at once, and the dialog gives -1.
		Click(Await.FindElement<Button>("CancelButton"));
		Assert.Equal(-1, (int)await Reply.WaitAsync(TimeSpan.FromSeconds(5)));
		Silent.Stop();
	}
}
