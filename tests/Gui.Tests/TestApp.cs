using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(Gui.Tests.TestApp))]

namespace Gui.Tests;

/// <summary>The application the windows run in: the includes of the till's App.axaml that these parts serve.</summary>
public class TestApp : Application
{
	[ModuleInitializer]
	internal static void FreshConfigFolder()
	{
		// %APPDATA% (device registration, XAML overrides) lives in a fresh folder per run.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("gui-tests").FullName);
	}

	public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

	public override void Initialize()
	{
		Styles.Add(new FluentTheme());
		foreach (var Source in new[] { "avares://Material.Icons.Avalonia/App.xaml", "avares://Citrus.Avalonia/Citrus.xaml",
			"avares://AvaloniaTools/OnScreenKeyBoard/OnScreenKeyBoard.axaml", "avares://PlatformAPI.Avalonia/Style/Styles.axaml",
			"avares://HorecaClient.Avalonia/Style/Styles.axaml" })
			Styles.Add(new StyleInclude(new Uri("avares://Gui.Tests/")) { Source = new Uri(Source) });
	}
}
