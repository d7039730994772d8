using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Horeca.Tests.TestApp))]
// The client's ports are fixed (UDP 6001 and 5091, TCP 5092): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Horeca.Tests;

/// <summary>The application the windows run in: the includes of the till's App.axaml that these parts serve.</summary>
public class TestApp : Application
{
	[ModuleInitializer]
	internal static void FreshConfigFolder()
	{
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("horeca-tests").FullName);
		// Discovery goes to the host stand-in on this machine, nowhere else.
		Environment.SetEnvironmentVariable("UDP_BROADCAST_ADDRESS", "127.0.0.1");
	}

	public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

	public override void Initialize()
	{
		Styles.Add(new FluentTheme());
		foreach (var Source in new[] { "avares://Material.Icons.Avalonia/App.xaml", "avares://Citrus.Avalonia/Citrus.xaml",
			"avares://AvaloniaTools/OnScreenKeyBoard/OnScreenKeyBoard.axaml", "avares://PlatformAPI.Avalonia/Style/Styles.axaml",
			"avares://HorecaClient.Avalonia/Style/Styles.axaml" })
			Styles.Add(new StyleInclude(new Uri("avares://Horeca.Tests/")) { Source = new Uri(Source) });
	}
}
