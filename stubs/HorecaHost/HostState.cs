// Part of the Horeca host stand-in: its state and the five endpoints the till calls.
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace HorecaHost;

/// <summary>
/// host.json in the state folder: the host's description, its physical address, the time of its
/// last database sync and the tills registered with it (by customer number, token, description and
/// address). The host's database is database/&lt;Table&gt;.json; a sync takes the tables named in
/// the source folder's structure.json from its tables/ (by default the platform stand-in's seed,
/// PlatformData beside this program).
/// </summary>
public class HostState
{
	public static readonly string[] Endpoints = ["HorecaHost/Application/RegisterDevice", "HorecaHost/Application/HostDetails",
		"HorecaHost/Application/LastDatabaseSync", "HorecaHost/Application/UpdateHostDescription", "HorecaHost/Application/SyncDatabase"];

	public string Folder { get; }
	readonly string Source;
	string StateFile => Path.Combine(Folder, "host.json");

	public HostState(string Folder, string Source)
	{
		this.Folder = Path.GetFullPath(Folder);
		this.Source = Source;
		if (!File.Exists(StateFile))
		{
			Directory.CreateDirectory(Folder);
			Save(new JsonObject
			{
				["description"] = "Horeca host",
				["physicalAddress"] = "02-" + string.Join("-", RandomNumberGenerator.GetBytes(5).Select(Value => Value.ToString("X2"))),
				["lastDatabaseSync"] = "1970-01-01 01:00:00",
				["devices"] = new JsonArray()
			});
		}
	}

	/// <summary>Read on every request, so the state folder may be changed while the host runs.</summary>
	JsonObject Load() => (JsonObject)JsonNode.Parse(File.ReadAllText(StateFile))!;

	void Save(JsonObject State)
	{
		File.WriteAllText(StateFile + ".tmp", State.ToJsonString(new() { WriteIndented = true }));
		File.Move(StateFile + ".tmp", StateFile, true);
	}

	static bool Registered(JsonObject State, IPAddress Till) => State["devices"]!.AsArray().Any(Device => (string?)Device!["address"] == Till.ToString());

	public JsonObject Discovery(IPAddress Till)
	{
		var State = Load();
		return new JsonObject
		{
			["IPAddress"] = IPAddress.Loopback.ToString(),
			["PhysicialAddress"] = (string?)State["physicalAddress"],
			["Registered"] = Registered(State, Till),
			["Description"] = (string?)State["description"]
		};
	}

	/// <summary>
	/// Only a registered till may ask anything but RegisterDevice. Progress is called with
	/// (stage, table, percentage) during SyncDatabase when the till asks for UDP events.
	/// </summary>
	public JsonNode? Answer(string Endpoint, JsonObject Parameters, IPAddress Till, Action<string, string, int> Progress)
	{
		var State = Load();
		if (Endpoint == "HorecaHost/Application/RegisterDevice")
		{
			var Token = Text(Parameters, "Token");
			var Devices = State["devices"]!.AsArray();
			Devices.Where(Device => (string?)Device!["token"] == Token).ToList().ForEach(Device => Devices.Remove(Device));
			Devices.Add(new JsonObject
			{
				["customerNumber"] = Text(Parameters, "CustomerNumber"),
				["token"] = Token,
				["description"] = Text(Parameters, "Description"),
				["address"] = Till.ToString()
			});
			Save(State);
			return true;
		}
		if (!Registered(State, Till))
		{
			throw new InvalidOperationException("This device is not registered with the host");
		}
		switch (Endpoint)
		{
			case "HorecaHost/Application/HostDetails":
				return new JsonObject
				{
					["device_description"] = (string?)State["description"],
					["device_operatingSystem"] = RuntimeInformation.OSDescription,
					["device_ipaddress"] = IPAddress.Loopback.ToString(),
					["device_physicalAddress"] = (string?)State["physicalAddress"],
					["device_lastDatabaseSync"] = (string?)State["lastDatabaseSync"]
				};
			case "HorecaHost/Application/UpdateHostDescription":
				State["description"] = Text(Parameters, "Description");
				Save(State);
				return true;
			case "HorecaHost/Application/SyncDatabase":
				Sync(State, (bool?)Parameters["Force"] ?? false, (bool?)Parameters["WithUDPEvents"] == true ? Progress : (_, _, _) => { });
				Save(State);
				break;
		}
		return (string?)State["lastDatabaseSync"];
	}

	/// <summary>
	/// Without Force only the tables whose source changed since the last sync are taken. Stages as
	/// the platform's sync reports them: Download, CreateTable and InsertData (rows) per table, Complete.
	/// </summary>
	void Sync(JsonObject State, bool Force, Action<string, string, int> Progress)
	{
		var LastSync = DateTime.ParseExact((string)State["lastDatabaseSync"]!, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		var Started = DateTime.Now;
		Progress("Download", "", 0);
		var Structure = JsonNode.Parse(File.ReadAllText(Path.Combine(Source, "structure.json")))!.AsObject();
		Progress("Download", "", 100);
		foreach (var (Table, _) in Structure)
		{
			var From = Path.Combine(Source, "tables", Table + ".json");
			var To = Path.Combine(Folder, "database", Table + ".json");
			if (!Force && File.Exists(To) && File.GetLastWriteTime(From) < LastSync)
			{
				continue;
			}
			Progress("CreateTable", Table, 0);
			Directory.CreateDirectory(Path.GetDirectoryName(To)!);
			Progress("CreateTable", Table, 100);
			var Rows = File.Exists(From) ? File.ReadAllText(From) : "[]";
			File.WriteAllText(To, Rows);
			Progress("InsertData", Table, JsonNode.Parse(Rows)!.AsArray().Count);
		}
		State["lastDatabaseSync"] = Started.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		Progress("Complete", "", 100);
	}

	static string Text(JsonObject Parameters, string Name)
	{
		var Value = (string?)Parameters[Name];
		return string.IsNullOrEmpty(Value) ? throw new ArgumentException(Name + " is missing") : Value;
	}
}
