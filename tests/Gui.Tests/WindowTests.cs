/*
 * Tests the shared message windows and controls headless inside the till application: Alert and
 * Confirm dialogs and how they open, a local XAML override, the register window's input check, the
 * on-screen keyboard, a converter and number parsing. The helpers at the top show a parent, click
 * a named button and read a named text block. Each click runs the queued UI jobs right away, so
 * every assertion sees the click's effect. Other test classes import these helpers as well.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaTools;
using Platform.GUI;
using Platform.GUI.Messages;
using Xunit;

// The windows run in the till's own application (App.axaml with all its includes), headless.
[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(Frontoffice.App))]

namespace Gui.Tests;

public class WindowTests
{
	/// <summary>
	/// Runs before any test in the assembly. On Linux, .NET takes ApplicationData from
	/// XDG_CONFIG_HOME, which is how the XAML override test below ends up in this folder.
	/// </summary>
	[ModuleInitializer]
	internal static void FreshConfigFolder()
	{
		// %APPDATA% (device registration, XAML overrides) lives in a fresh folder per run.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("gui-tests").FullName);
	}

	/// <summary>
	/// Dialogs wait for their parent to be shown, so the parent is shown before it is returned.
	/// </summary>
	internal static WindowHelper OpenParent()
	{
		var Parent = new WindowHelper();
		Parent.Show();
		return Parent;
	}

	/// <summary>
	/// Raises Click as a routed event without pointer input, then runs queued UI jobs so the
	/// handlers' effects are in place when it returns.
	/// </summary>
	internal static void Click(WindowHelper Window, string Name)
	{
		Window.FindElement<Button>(Name).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
		Dispatcher.UIThread.RunJobs();
	}

	internal static string Text(WindowHelper Window, string Name) => Window.FindElement<TextBlock>(Name).Text;

	[AvaloniaFact]
	public async Task AlertShowsItsTextsAndNotifiesUntilClosed()
	{
		int Notified = 0;
		// NotifyCallAction is a static hook; here it counts how often the Alert notifies.
		Alert.NotifyCallAction = () => Notified++;
		var Parent = OpenParent();

		var Window = WindowHelper.CreateWindow<Alert>().WithMessage("Printer offline").WithException(new InvalidOperationException("Papier op"));
		// ShowDialog is not awaited yet. Running the jobs opens the dialog, so its texts can be
		// read while it is modal.
		var Shown = Window.ShowDialog(Parent);
		Dispatcher.UIThread.RunJobs();

		Assert.Equal("Printer offline", Text(Window, "MessageText"));
		Assert.Equal("Papier op", Text(Window, "ExceptionText"));
		Assert.Equal(1, Notified);
		// While the modal is open the parent carries the OpenedModal class, and closing the modal
		// with OK removes it again.
		Assert.Contains("OpenedModal", Parent.Classes);
		Click(Window, "OkButton");
		await Shown;
		Assert.False(Window.IsVisible);
		Assert.DoesNotContain("OpenedModal", Parent.Classes);
	}

	[AvaloniaFact]
	public async Task DialogsWaitForTheirParentsAndOpenFromOtherThreads()
	{
		// The first pass calls ShowDialog on the UI thread before the parents are shown. The
		// second calls it from thread-pool threads with both parents already shown.
		foreach (var OtherThread in new[] { false, true })
		{
			var (Parent, Owner) = (new WindowHelper(), new WindowHelper());
			if (OtherThread) { Parent.Show(); Owner.Show(); }
			var Shown = WindowHelper.CreateWindow<Alert>().WithMessage("Printer offline");
			var Asked = WindowHelper.CreateWindow<Confirm>().WithMessage("Doorgaan?");
			var Closed = OtherThread ? Task.Run(() => Shown.ShowDialog(Parent)) : Shown.ShowDialog(Parent);
			var Answer = OtherThread ? Task.Run(() => Asked.ShowDialog<bool>(Owner)) : Asked.ShowDialog<bool>(Owner);

			// On the UI thread a dialog waits for its parent to be shown, without blocking it.
			Dispatcher.UIThread.RunJobs();
			Parent.Show();
			Owner.Show();
			// Polls up to 200 times, 50 ms apart, until both dialogs are visible, and fails with a
			// message after about 10 seconds.
			for (var Tries = 0; !(Shown.IsVisible && Asked.IsVisible); Tries++)
			{
				Assert.True(Tries < 200, "the dialogs did not open");
				await Task.Delay(50);
				Dispatcher.UIThread.RunJobs();
			}
			Click(Shown, "OkButton");
			Click(Asked, "YesButton");
			await Closed;
			Assert.True(await Answer);
		}
	}

	[AvaloniaFact]
	public async Task ConfirmGivesTrueForTheFirstButtonAndFalseForTheSecond()
	{
		var Parent = OpenParent();
		// YesButton must give true and NoButton false. A new Confirm is built for each pass
		// because each one closes once it is answered.
		foreach (var (Button, Expected) in new[] { ("YesButton", true), ("NoButton", false) })
		{
			var Confirm = WindowHelper.CreateWindow<Confirm>().WithTitle("Manager vereist").WithMessage("Doorgaan?").WithButtonTexts("Inloggen", "Annuleren");
			var Answer = Confirm.ShowDialog<bool>(Parent);
			Dispatcher.UIThread.RunJobs();
			// WithTitle, WithMessage and WithButtonTexts fill TitleText, MessageText, YesText and
			// NoText, in that order.
			Assert.Equal(("Manager vereist", "Doorgaan?", "Inloggen", "Annuleren"), (Text(Confirm, "TitleText"), Text(Confirm, "MessageText"), Text(Confirm, "YesText"), Text(Confirm, "NoText")));
			Click(Confirm, Button);
			Assert.Equal(Expected, await Answer);
		}
	}

	[AvaloniaFact]
	public void RegisterWindowRefusesAnEmptyCustomerNumber()
	{
		var Parent = OpenParent();
		var Register = WindowHelper.CreateWindow<RegisterWindow>();
		// The dialog task is dropped; the test only needs the window open so its fields and
		// buttons respond.
		_ = Register.ShowDialog(Parent);
		Register.FindElement<TextBox>("RegistrationCode").Text = "1234";
		Register.FindElement<TextBox>("DeviceDescription").Text = "Kassa 1";

		Click(Register, "RegisterButton");

		// Every field except the customer number is filled, so the Alert child carries the
		// Register_Exception text. Clicking OK closes it before the test ends.
		var Shown = Assert.IsType<Alert>(Register.GetChildWindow());
		Assert.Equal(Register.FindResource("Register_Exception"), Text(Shown, "MessageText"));
		Click(Shown, "OkButton");
	}

	[AvaloniaFact]
	public void LocalXamlOverrideBuildsTheWindow()
	{
		// ApplicationData points into the fresh folder set by the module initializer; the override
		// file goes under the application's name and a XAML folder.
		var Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDomain.CurrentDomain.FriendlyName, "XAML");
		Directory.CreateDirectory(Folder);
		File.WriteAllText(Path.Combine(Folder, "Message.xaml"), """
			<m:Message xmlns="https://github.com/avaloniaui" xmlns:m="clr-namespace:Platform.GUI.Messages;assembly=PlatformAPI.Avalonia" Title="Eigen melding">
			  <StackPanel><TextBlock Name="MessageText"/><Button Name="OkButton" Content="Sluiten"/></StackPanel>
			</m:Message>
			""");
		try
		{
			// CreateWindow builds Message from the file, so the title and button text come from
			// it, while WithMessage still finds MessageText by name.
			var Message = WindowHelper.CreateWindow<Message>().WithMessage("Hallo");
			Assert.Equal("Eigen melding", Message.Title);
			Assert.Equal("Sluiten", Message.FindElement<Button>("OkButton").Content);
			Assert.Equal("Hallo", Text(Message, "MessageText"));
		}
		finally
		{
			// Deleting the file keeps later Message windows on the built-in layout.
			File.Delete(Path.Combine(Folder, "Message.xaml"));
		}
	}

	[AvaloniaFact]
	public void OnScreenKeyBoardTypesIntoTheFocusedTextBox()
	{
		// Once the box is focused, the PART_Keyboard border inside the keyboard template becomes
		// visible.
		OnScreenKeyBoard.Enable(true);
		var Box = new OnScreenKeyBoardTextBox { TextTransform = OnScreenKeyBoardTextBoxTextTransform.Uppercase };
		var Keyboard = new OnScreenKeyBoard { Content = new StackPanel { Children = { Box } } };
		var Window = new WindowHelper { Content = Keyboard };
		Window.Show();
		var Enter = 0;
		Box.KeyUp += (Sender, Args) => Enter += Args.Key == Key.Enter ? 1 : 0;

		Box.Focus();
		Dispatcher.UIThread.RunJobs();
		var Keys = Keyboard.GetVisualDescendants().OfType<Border>().Single(Child => Child.Name == "PART_Keyboard");
		Assert.True(Keys.IsVisible);
		// Pressing A, B, backspace, C and enter gives A, then AB, then A, then AC. Enter raises
		// one KeyUp with Key.Enter, and focus stays in the box.
		foreach (var Label in new[] { "A", "B", "⌫", "C", "⏎" })
		{
			Keys.GetVisualDescendants().OfType<Button>().First(Key => (string)Key.Content == Label).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
		}

		Assert.Equal("AC", Box.Text);
		Assert.Equal(1, Enter);
		Assert.True(Box.IsFocused);
	}

	[Fact]
	public void EmptyConverterShowsADashForNoValue()
	{
		Avalonia.Data.Converters.IValueConverter Converter = new AvaloniaTools.Converters.Empty();
		// Null and an empty string both become a dash, while a non-empty string passes through
		// unchanged.
		Assert.Equal(["-", "-", "Brood"], new[] { null, "", "Brood" }.Select(Value => Converter.Convert(Value, typeof(string), null, CultureInfo.InvariantCulture)));
	}

	[Fact]
	public void ParseDoubleReadsDotAndCommaAlikeInAnyCulture()
	{
		var Culture = CultureInfo.CurrentCulture;
		// Restoring the culture in finally keeps other tests from running under nl-NL.
		try
		{
			foreach (var Name in new[] { "en-US", "nl-NL" })
			{
				CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo(Name);
				// Dot and comma both read as 1.5 in either culture, text that is not a number
				// gives 0, and 12.0.ToString() comes back as 12 through ParseInt.
				Assert.Equal((1.5, 1.5, 0d, 12), ("1.5".ParseDouble(), "1,5".ParseDouble(), "x".ParseDouble(), 12.0.ToString().ParseInt()));
			}
		}
		finally
		{
			CultureInfo.CurrentCulture = Culture;
		}
	}
}
