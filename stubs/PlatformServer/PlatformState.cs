// Part of the platform stand-in: the state folder it answers from.
using System.Text.Json.Nodes;

namespace PlatformServer;

/// <summary>
/// The server's data: platform.json (applications, customer, location information),
/// devices.json (registered devices), structure.json with tables/&lt;Table&gt;.json (the till
/// database) and cdn/ (files). A new state folder starts as a copy of the seed.
/// </summary>
public class PlatformState
{
	public string Folder { get; }

	PlatformState(string Folder)
	{
		this.Folder = Folder;
	}

	public static PlatformState Open(string Folder, string Seed)
	{
		if (!File.Exists(Path.Combine(Folder, "platform.json")))
		{
			foreach (var SeedFile in Directory.GetFiles(Seed, "*", SearchOption.AllDirectories))
			{
				var Target = Path.Combine(Folder, Path.GetRelativePath(Seed, SeedFile));
				Directory.CreateDirectory(Path.GetDirectoryName(Target)!);
				File.Copy(SeedFile, Target, true);
			}
		}
		return new PlatformState(Path.GetFullPath(Folder));
	}

	/// <summary>Reads a JSON file of the state; a missing file reads as the given empty value.</summary>
	public JsonNode Read(string File, JsonNode Empty)
	{
		var FilePath = Path.Combine(Folder, File);
		return System.IO.File.Exists(FilePath) ? JsonNode.Parse(System.IO.File.ReadAllText(FilePath))! : Empty;
	}

	/// <summary>Writes a JSON file of the state through a temporary file, so a reader never sees half of it.</summary>
	public void Write(string File, JsonNode Content)
	{
		var FilePath = Path.Combine(Folder, File);
		Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
		System.IO.File.WriteAllText(FilePath + ".tmp", Content.ToJsonString(new() { WriteIndented = true }));
		System.IO.File.Move(FilePath + ".tmp", FilePath, true);
	}

	public JsonObject Platform() => (JsonObject)Read("platform.json", new JsonObject());

	public JsonObject Devices() => (JsonObject)Read("devices.json", new JsonObject());

	public void SaveDevices(JsonObject Devices) => Write("devices.json", Devices);

	public JsonObject Structure() => (JsonObject)Read("structure.json", new JsonObject());

	/// <summary>The rows of one table of the till database, one object per row.</summary>
	public JsonArray Table(string Name) => (JsonArray)Read(Path.Combine("tables", Name + ".json"), new JsonArray());

	public void SaveTable(string Name, JsonArray Rows) => Write(Path.Combine("tables", Name + ".json"), Rows);
}
