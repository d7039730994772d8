using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using AvaloniaTools;
using CheckoutCore.DAO;
using CheckoutCore.Hardware;
using Frontoffice;
using Frontoffice.GUI;
using Frontoffice.GUI.Theme;
using Platform;
using Platform.GUI.Messages;
using Xunit;

namespace Till.Tests;

/// <summary>A till started on the seed with a cashier logged in, and what its receipt holds.</summary>
public static class Sale
{
	/// <summary>The main screen as a restart leaves it: the account logged in, a fresh receipt.</summary>
	public static async Task<MainWindow> Started(int Account = 1, params HardwareDeviceObject[] Hardware)
	{
		await Till.Configured(new SettingsObject { DeviceDescription = "Kassa 1", ConfigurationId = 1, SaleZoneId = 1, Hardware = [.. Hardware] });
		Receipts.Reset();
		CurrentState.SetAccountId(Account);
		var Main = new MainWindow();
		Main.Show();
		Till.Until(() => Main.GetVisualDescendants().OfType<Button>().Any(Slot => Slot.Classes.Contains("Active")), "the receipt on screen");
		return Main;
	}

	public static OrdersDAO Order() => Receipts.LoadReceipt(Receipts.FetchActiveReceipts().SelectedReceipt);

	public static List<OrdersRulesDAO> Lines() => Order().order_parts.SelectMany(Part => Part.part_rules).ToList();

	/// <summary>Taps the receipt line with this text on the main screen.</summary>
	public static void Select(MainWindow Main, string Description)
	{
		var Grid = Main.FindControl<ThemeReceipt>("ReceiptLines")!.GetVisualDescendants().OfType<DataGrid>().First();
		Till.Until(() => Grid.ItemsSource!.Cast<ReceiptLine>().Any(Line => Line.rule_description == Description), Description + " on the receipt");
		Grid.SelectedIndex = Grid.ItemsSource!.Cast<ReceiptLine>().ToList().FindIndex(Line => Line.rule_description == Description);
	}

	/// <summary>Types into the text boxes of the window, in order.</summary>
	public static void Fill(Window Window, params string[] Texts)
	{
		var Boxes = Window.GetVisualDescendants().OfType<OnScreenKeyBoardTextBox>().ToList();
		for (var Index = 0; Index < Texts.Length; Index++)
		{
			Boxes[Index].Text = Texts[Index];
		}
	}

	/// <summary>Answers the message on top (Alert, Confirm or Message) with the named button and gives its text.</summary>
	public static string Answer<T>(string Button) where T : Window
	{
		var Message = Till.Shown<T>();
		var Text = Till.Text(Message, "MessageText");
		Till.Click(Message, Button);
		return Text;
	}
}

public class ArticleJobTests
{
	[AvaloniaFact]
	public async Task SearchAddsTheChosenArticleAndInfoShowsOneWithoutBookingIt()
	{
		using var Server = new PlatformServerFixture();
		var Main = await Sale.Started();
		try
		{
			Till.Press(Main, "Zoeken");
			var Search = Till.Shown<SearchArticlesWindow>();
			Assert.Equal(6, Search.Results.Columns.Count);
			var Keywords = Search.FindControl<TextBox>("Keywords")!;
			Keywords.Text = "crois";
			Keywords.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyUpEvent, Key = Key.S });
			Assert.Equal("Croissant", Assert.Single(Search.Results.ItemsSource!.Cast<ArticlesSimplifiedDAO>()).article_description);
			Search.Results.SelectedIndex = 0;
			Till.Click(Search, "AddButton");
			Till.Until(() => Sale.Lines().Any(Line => Line.rule_description == "Croissant"), "the croissant");

			Till.Press(Main, "Info");
			Till.Type(Main, "5412345000013\n");
			var Info = Till.Shown<ArticleInfoWindow>();
			Assert.Equal(("Boerenbrood wit", "Brood & banket"), (Till.Text(Info, "Description"), Till.Text(Info, "Department")));
			Till.Click(Info, "CloseButton");
			Assert.Single(Sale.Lines());
		}
		finally
		{
			Till.CloseAll();
		}
	}
}
