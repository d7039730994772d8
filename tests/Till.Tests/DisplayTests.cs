/*
 * Drives the till headlessly to check what the customer sees. A proxy gives a window a two-monitor
 * layout, so the customer display can be placed on the second screen. The first test follows that
 * display from closed, to welcome after a login, to the receipt once an article is pressed, and to
 * the article's picture once a line is selected, while a scripted pole display receives the same
 * line. The second test switches the configuration to a custom layout, and the third checks that
 * theme controls register their properties under their own names.
 */
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Platform;
using Avalonia.VisualTree;
using Frontoffice;
using Frontoffice.GUI;
using Frontoffice.GUI.Theme;
using Newtonsoft.Json.Linq;
using Platform;
using Xunit;

namespace Till.Tests;

/// <summary>
/// Stands in for the till's second monitor: the screens of a window (the headless platform has
/// one). Avalonia's screen interface is not implementable in code, so it answers as a proxy.
/// </summary>
public class TwoScreens : DispatchProxy
{
	/// <summary>
	/// Each Screen takes scaling, bounds, working area and whether it is primary. The second screen
	/// starts at x 1280, just right of the 1280-wide first one, which is why the customer display
	/// is expected at Position.X 1280.
	/// </summary>
	static readonly Screen[] All = [
		new Screen(1, new PixelRect(0, 0, 1280, 800), new PixelRect(0, 0, 1280, 800), true),
		new Screen(1, new PixelRect(1280, 0, 800, 600), new PixelRect(1280, 0, 800, 600), false)];

	/// <summary>
	/// Every call on the screen interface arrives here by member name. Anything not listed, such as
	/// a lookup by point or by window, is answered with the primary screen, and the Changed event
	/// accessors do nothing.
	/// </summary>
	protected override object? Invoke(MethodInfo? Method, object?[]? Arguments) => Method!.Name switch
	{
		"get_AllScreens" => All,
		"get_ScreenCount" => All.Length,
		"RequestScreenDetails" => Task.FromResult(true),
		"get_Changed" or "set_Changed" => null,
		_ => All[0]
	};

	public static void On(Window Window)
	{
		// The interface is internal, so it is looked up by its name. If it or the private _screens
		// field is not found, the null-forgiving lookups throw here at once.
		var Impl = DispatchProxy.Create(typeof(Screen).Assembly.GetType("Avalonia.Platform.IScreenImpl")!, typeof(TwoScreens));
		typeof(TopLevel).GetField("_screens", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(Window, Activator.CreateInstance(typeof(Screens), Impl));
	}
}

public class DisplayTests
{
	[AvaloniaFact]
	public async Task TheCustomerSeesClosedWelcomeTheReceiptAndTheSelectedArticle()
	{
		using var Server = new PlatformServerFixture();
		using var Pole = new Device("display.py", "CustomerDisplay", "IO_Drivers.CustomerDisplays.CD5220");
		var Main = await Sale.Started(0, [Pole.Settings], TwoScreens.On);
		try
		{
			var Display = Till.Shown<CustomerDisplayWindow>();
			Assert.Equal(1280, Display.Position.X);
			Till.Until(() => Display.CustomerDisplayState == CustomerDisplayStates.Closed, "the closed display");
			var Login = Till.Shown<LoginWindow>();
			Login.FindControl<DataGrid>("Accounts")!.SelectedIndex = 0;
			Till.Keypad(Login, "1234");
			Till.Until(() => Display.CustomerDisplayState == CustomerDisplayStates.Welcome, "the welcome");
			Assert.Equal("Buurtwinkel De Molen", Till.Text(Display, "LocationName"));

			Sale.Press(Main, "Boerenbrood");
			Till.Until(() => Display.CustomerDisplayState == CustomerDisplayStates.Receipt, "the receipt on the display");
			var Lines = Display.FindControl<ThemeReceipt>("ReceiptLines")!;
			// The receipt grid lives inside the theme control's template, so it is found through
			// the visual tree; the wait holds until its items include the bread's line.
			Till.Until(() => Lines.GetVisualDescendants().OfType<DataGrid>().FirstOrDefault()?.ItemsSource?.Cast<ReceiptLine>().Any(Line => Line.rule_description == "Boerenbrood wit") == true, "the bread on the display");
			// The pole cuts the description to fit its line and follows it with the subtotal.
			Pole.WaitFor("[Boerenbro...  € 3,20][Subtotaal     € 3,20]");

			Sale.Select(Main, "Boerenbrood wit");
			var Image = Display.FindControl<Image>("ArticleImage")!;
			Till.Until(() => ((Control)Image.Parent!).IsVisible && Image.Source != null, "the bread's picture");
		}
		finally
		{
			Sale.Done();
		}
	}

	[AvaloniaFact]
	public async Task ACustomDisplayIsLoadedFromTheConfiguredXaml()
	{
		using var Server = new PlatformServerFixture();
		var Configurations = Path.Combine(Server.StateFolder, "tables", "POSConfigurations.json");
		var Table = JArray.Parse(File.ReadAllText(Configurations));
		// Only the first configuration row changes, and it changes before the till starts, so the
		// display window is built from the custom XAML.
		Table[0]["config_customerDisplay"] = "CUSTOM";
		File.WriteAllText(Configurations, Table.ToString());
		var Main = await Sale.Started(0, null, TwoScreens.On);
		try
		{
			var Display = Till.Shown<CustomerDisplayWindow>();
			Till.Until(() => Display.FindControl<TextBlock>("Closed")?.IsVisible == true, "the custom display, closed");
			Assert.False(Display.FindControl<TextBlock>("Welcome")!.IsVisible);
		}
		finally
		{
			Sale.Done();
		}
	}
}

public class ThemePropertyTests
{
	[AvaloniaFact]
	public void TheSearchBoxTheReceiptCellsOverlaysAndButtonGridsOwnTheirProperties()
	{
		// The property registry finds each by its name on the control that has it.
		Assert.Same(ArticleSearchBox.ArticleIdProperty, AvaloniaPropertyRegistry.Instance.FindRegistered(typeof(ArticleSearchBox), "ArticleId"));
		Assert.Same(ReceiptCell.TypeProperty, AvaloniaPropertyRegistry.Instance.FindRegistered(typeof(ReceiptCell), "Type"));
		Assert.Same(ThemeOverlay.TemplateNameProperty, AvaloniaPropertyRegistry.Instance.FindRegistered(typeof(ThemeOverlay), "TemplateName"));
		Assert.Same(ThemeButtonGrid.LayerProperty, AvaloniaPropertyRegistry.Instance.FindRegistered(typeof(ThemeButtonGrid), "Layer"));
	}
}
