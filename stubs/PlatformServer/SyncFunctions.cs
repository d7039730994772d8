// Part of the platform stand-in: the location information and the till database sync.
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

namespace PlatformServer;

public static class SyncFunctions
{
	[Function("fetchLocationInformation")]
	public static JsonNode? FetchLocationInformation(PlatformCall Call)
	{
		Call.Device(Call.State.Devices());
		return Call.State.Platform()["locationInformation"]?.DeepClone();
	}

	/// <summary>
	/// [force 0/1, lastSync "YYYY-MM-DD HH:mm:ss"]: base64 of a zip holding __databaseStructure.json,
	/// __syncTime.txt and &lt;Table&gt;.txt per table (a JSON array: the column names, then one array
	/// per row). Without force, a table with a *_revisionTimestamp column sends only the rows
	/// revised since lastSync; other tables are sent whole.
	/// </summary>
	[Function("syncDatabase")]
	public static JsonNode? SyncDatabase(PlatformCall Call)
	{
		Call.Device(Call.State.Devices());
		var Force = Call.Text(0) is "1" or "true";
		var LastSync = Call.Text(1);
		var Structure = Call.State.Structure();
		using var Stream = new MemoryStream();
		using (var Zip = new ZipArchive(Stream, ZipArchiveMode.Create, true))
		{
			AddEntry(Zip, "__databaseStructure.json", Structure.ToJsonString());
			AddEntry(Zip, "__syncTime.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			foreach (var (Table, Columns) in Structure)
			{
				var Names = Columns!.AsObject().Select(Column => Column.Key).ToList();
				var Revision = Names.FirstOrDefault(Name => Name.EndsWith("_revisionTimestamp"));
				var Rows = new JsonArray(new JsonArray(Names.Select(Name => (JsonNode?)Name).ToArray()));
				foreach (var Row in Call.State.Table(Table))
				{
					if (!Force && Revision != null && string.CompareOrdinal((string?)Row![Revision] ?? "", LastSync) < 0)
					{
						continue;
					}
					Rows.Add(new JsonArray(Names.Select(Name => Row![Name]?.DeepClone() ?? DefaultValue(Columns[Name]!)).ToArray()));
				}
				AddEntry(Zip, Table + ".txt", Rows.ToJsonString());
			}
		}
		return Convert.ToBase64String(Stream.ToArray());
	}

	/// <summary>[timestamp]: the device's last completed sync.</summary>
	[Function("saveSyncTimestamp")]
	public static JsonNode? SaveSyncTimestamp(PlatformCall Call)
	{
		var Devices = Call.State.Devices();
		Call.Device(Devices)["lastSync"] = Call.Text(0);
		Call.State.SaveDevices(Devices);
		return true;
	}

	/// <summary>A column a row leaves out takes the column's default, typed by its dataType.</summary>
	static JsonNode? DefaultValue(JsonNode Column)
	{
		var Default = (string?)Column["default"];
		return Default == null ? null : (string?)Column["dataType"] switch
		{
			"INTEGER" => long.Parse(Default, CultureInfo.InvariantCulture),
			"REAL" => double.Parse(Default, CultureInfo.InvariantCulture),
			_ => Default
		};
	}

	static void AddEntry(ZipArchive Zip, string Name, string Content)
	{
		using var Writer = new StreamWriter(Zip.CreateEntry(Name).Open(), new UTF8Encoding(false));
		Writer.Write(Content);
	}
}
