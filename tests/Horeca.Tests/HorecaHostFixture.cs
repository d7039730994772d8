using System.Diagnostics;
using System.Text.Json.Nodes;

namespace Horeca.Tests;

/// <summary>Runs the Horeca host stand-in (bin/HorecaHost.dll) on its fixed loopback ports with a fresh state folder.</summary>
public sealed class HorecaHostFixture : IDisposable
{
	readonly Process Host;
	readonly string StateFolder = Directory.CreateTempSubdirectory("horeca-host").FullName;
	string StateFile => Path.Combine(StateFolder, "host.json");

	public HorecaHostFixture()
	{
		var Info = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
		foreach (var Arg in new[] { Path.Combine(Suite.Bin, "HorecaHost.dll"), "--state", StateFolder, "--source", Path.Combine(Suite.Bin, "PlatformData") })
			Info.ArgumentList.Add(Arg);
		Host = Process.Start(Info)!;
		// Its first line says it listens; a busy port ends it without one.
		if (Host.StandardOutput.ReadLine() == null)
			throw new InvalidOperationException("The Horeca host did not start (UDP 5091 or TCP 5092 busy?)");
	}

	/// <summary>The host's host.json, read or changed between requests.</summary>
	public JsonObject State
	{
		get => (JsonObject)JsonNode.Parse(File.ReadAllText(StateFile))!;
		set => File.WriteAllText(StateFile, value.ToJsonString());
	}

	/// <summary>Registers this machine's till at the host (true) or forgets every till (false).</summary>
	public void Registered(bool Registered)
	{
		var Changed = State;
		Changed["devices"] = Registered ? new JsonArray(new JsonObject { ["customerNumber"] = "100200", ["token"] = "t", ["description"] = "Kassa", ["address"] = "127.0.0.1" }) : new JsonArray();
		State = Changed;
	}

	public void Dispose()
	{
		try { Host.Kill(true); Host.WaitForExit(); } catch (InvalidOperationException) { }
		try { Directory.Delete(StateFolder, true); } catch (IOException) { }
	}
}
