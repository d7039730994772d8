/*
 * Exercises the login window and the sticker printer against a fake platform server whose tables
 * are JSON files in its state folder. The login test edits an article row without the till
 * knowing, which tells a short sync from a full one, and counts finished syncs through a static
 * event. It then walks a cashier with PIN 0000 through choosing a new PIN and checks that the PIN
 * is stored both locally and on the platform. The sticker test sends label printing to a spool
 * folder and reads each job file back.
 */
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using CheckoutCore.Hardware;
using Frontoffice.GUI;
using Platform;
using Platform.GUI;
using Platform.GUI.Messages;
using Xunit;

namespace Till.Tests;

public class LoginTests
{
	/// <summary>
	/// Presses OK on whichever window of that type is showing.
	/// </summary>
	static void Ok<T>() where T : Window => Till.Click(Till.Shown<T>(), "OkButton");

	static JsonObject Row(PlatformServerFixture Server, string Table, string Key, int Id, out JsonArray Rows)
	{
		Rows = JsonNode.Parse(File.ReadAllText(Path.Combine(Server.StateFolder, "tables", Table + ".json")))!.AsArray();
		// Single throws when no row, or more than one row, has that id. The whole array comes back
		// through Rows, so the caller can change the row and write the table back.
		return Rows.OfType<JsonObject>().Single(Row => (int)Row[Key]! == Id);
	}

	[AvaloniaFact]
	public async Task ACashierWithPin0000SetsANewPinAndALongPressSyncsTheWholeDatabase()
	{
		using var Server = new PlatformServerFixture();
		await Till.Configured(new SettingsObject { DeviceDescription = "Kassa 1", ConfigurationId = 1, SaleZoneId = 1 });
		CurrentState.SetAccountId(0);
		// The platform renamed the bread without a new revision: only a full sync brings it.
		var Bread = Row(Server, "Articles", "article_articleId", 1, out var Articles);
		Bread["article_description"] = "Boerenbrood grof";
		File.WriteAllText(Path.Combine(Server.StateFolder, "tables", "Articles.json"), Articles.ToJsonString());
		int Syncs = 0;
		// The count is raised with Interlocked because a sync may finish on a different thread
		// from the test's.
		SyncEvent Counted = () => Interlocked.Increment(ref Syncs);
		DatabaseSync.OnSyncFinished += Counted;
		var Main = new MainWindow();
		Main.Show();
		try
		{
			var Login = Till.Shown<LoginWindow>();
			// The main screen's own sync when it opens.
			Till.Until(() => Syncs == 1 && !DatabaseSync.IsSyncing, "the sync at the start");
			var Sync = Login.FindControl<Button>("SyncDatabase")!;
			// The button's centre in window coordinates, so the simulated press lands on it.
			var Point = Sync.TranslatePoint(new Point(Sync.Bounds.Width / 2, Sync.Bounds.Height / 2), Login)!.Value;
			Login.MouseDown(Point, MouseButton.Left);
			Login.MouseUp(Point, MouseButton.Left);
			// A press released at once is the short sync: the count reaches 2, and the renamed
			// description is not fetched.
			Till.Until(() => Syncs == 2 && !Login.OwnedWindows.Any(Owned => Owned.IsVisible), "the short sync");
			Assert.Equal("Boerenbrood wit", CheckoutCore.Articles.FetchArticle(1).article_description);
			Login.MouseDown(Point, MouseButton.Left);
			// Holding the button starts the full sync before the release, and that is the sync
			// that brings the changed description.
			Till.Until(() => Syncs == 3, "the full sync while the button is held");
			Login.MouseUp(Point, MouseButton.Left);
			Till.Until(() => !Login.OwnedWindows.Any(Owned => Owned.IsVisible), "the sync window closing");
			Assert.Equal("Boerenbrood grof", CheckoutCore.Articles.FetchArticle(1).article_description);

			// Tom still has PIN 0000: he chooses a new one, typed twice (a mismatch starts over).
			Login.Results.SelectedItem = Login.Results.ItemsSource!.Cast<LoginEmployeeRecord>().Single(Record => Record.account?.account_display == "Tom Janssens");
			Till.Keypad(Login, "0000");
			Ok<Message>();
			Till.Keypad(Login, "4321");
			Till.Keypad(Login, "4312");
			Assert.Equal("De twee pincodes zijn niet gelijk. Probeer het opnieuw.", Till.Text(Till.Shown<Alert>(), "MessageText"));
			Ok<Alert>();
			Till.Keypad(Login, "4321");
			Till.Keypad(Login, "4321");
			Assert.Equal("Uw nieuwe pincode is opgeslagen.", Till.Text(Till.Shown<Message>(), "MessageText"));
			Ok<Message>();
			Till.Until(() => Till.Text(Main, "CurrentAccount") == "Tom Janssens", "Tom logged in");
			Assert.Equal("4321", CheckoutCore.Accounts.FetchAccount(2).account_PINCode);
			Assert.Equal("4321", (string?)Row(Server, "Accounts", "account_accountId", 2, out _)["account_PINCode"]);
		}
		finally
		{
			// The event is static, so unsubscribing keeps this counter from following later tests.
			DatabaseSync.OnSyncFinished -= Counted;
			BackOffice.Done();
		}
	}
}

public class StickerTests
{
	[AvaloniaFact]
	public async Task StickersOfAnArticleAndOfAWeighedArticlePrintOnTheLabelPrinter()
	{
		using var Server = new PlatformServerFixture();
		var Spool = Directory.CreateTempSubdirectory("till-spool").FullName;
		Directory.CreateDirectory(Path.Combine(Spool, "Etiket"));
		// Printing goes to this folder. Each job is a file in the printer's subfolder, named job
		// plus a six-digit number, which is the name Job reads.
		Environment.SetEnvironmentVariable("WINSPOOL_DIR", Spool);
		var Main = await BackOffice.Open(new SettingsObject
		{
			DeviceDescription = "Kassa 1", ConfigurationId = 1, SaleZoneId = 1,
			Hardware = [new HardwareDeviceObject
			{
				DeviceId = "labels", DeviceType = "StickerPrinter", Driver = "IO_Drivers.StickerPrinters.Dymo", ConnectionType = "Printing", PrintingPrinter = "Etiket"
			}]
		});
		string Job(int Number) => File.ReadAllText(Path.Combine(Spool, "Etiket", $"job{Number:D6}"));
		try
		{
			Till.Press(Main, "Zoeken");
			var Search = Till.Shown<SearchArticlesWindow>();
			Till.Until(() => Search.PrintSticker.IsVisible, "the sticker printer");
			void Stickers(string Article, string Digits)
			{
				Search.Results.SelectedItem = ((IEnumerable<CheckoutCore.DAO.ArticlesSimplifiedDAO>)Search.Results.ItemsSource!).Single(Found => Found.article_description == Article);
				Till.Click(Search, "PrintSticker");
				var Sticker = Till.Shown<ArticleStickerWindow>();
				Till.Keypad(Sticker, Digits);
				Till.Click(Sticker, "Print");
				Till.Click(Sticker, "Close");
			}

			// Two copies of the bread's label: its own EAN-13, 268 and the article number.
			Stickers("Boerenbrood wit", "2");
			// The two copies are jobs 1 and 2, so waiting for the second file waits for both.
			Till.Until(() => File.Exists(Path.Combine(Spool, "Etiket", "job000002")), "two labels");
			Assert.Equal(Job(1), Job(2));
			// Each label holds the description, the price and the code, and ends with a form feed.
			Assert.Equal(["Boerenbrood wit", "€ 3,20", "2680000000019", "\f"], Job(1).Split('\n'));

			// The cheese by weight: 1250 g, the scale label code with the grams and that price.
			Stickers("Kaas Gouda jong", "1250");
			Till.Until(() => File.Exists(Path.Combine(Spool, "Etiket", "job000003")), "the cheese label");
			Assert.Contains("2100010012500", Job(3));
			// 1,250 kg at 14,90 per kg is 18,625, shown as 18,62.
			Assert.StartsWith("Kaas Gouda jong\n€ 18,62\n1.250kg x 14.90 p/kg", Job(3));
			// 1001 g, which the kilos do not give back exactly in floating point: still whole grams.
			Stickers("Kaas Gouda jong", "1001");
			Till.Until(() => File.Exists(Path.Combine(Spool, "Etiket", "job000004")), "the second cheese label");
			Assert.Contains("2100010010018", Job(4));
			Till.Click(Search, "Cancel");
		}
		finally
		{
			BackOffice.Done();
			Directory.Delete(Spool, true);
		}
	}
}
