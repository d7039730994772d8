// Part of the platform stand-in: the customers (relations) a till edits. A relation the till saves
// is kept in the seed's Relations, RelationsAddresses and RelationsPersons tables, so the next
// database sync brings it to every till. The VAT check stands in for the EU's VIES service: a
// number is valid when its own check digits hold (BE, NL, DE, FR and LU numbers; others are not
// valid), and the registered name and address are those of the relation known with that number.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace PlatformServer;

public static class CustomerFunctions
{
	/// <summary>The platform's own country: a number without a country prefix is taken as one of its numbers.</summary>
	const string HomeCountry = "BE";

	/// <summary>
	/// [vatNumber]: {valid, companyname, address, timestamp, intraCommunity}; intraCommunity is a
	/// valid number of another member state than the platform's own.
	/// </summary>
	[Function("fetchVIESInformation")]
	public static JsonNode? FetchVIESInformation(PlatformCall Call)
	{
		Call.Device(Call.State.Devices());
		var Number = Normalised(Call.Text(0));
		var Country = char.IsLetter(Number.FirstOrDefault()) ? Number[..2] : HomeCountry;
		var Digits = char.IsLetter(Number.FirstOrDefault()) ? Number[2..] : Number;
		var Valid = CheckDigitsHold(Country, Digits);
		var Known = Valid ? Call.State.Table("Relations").OfType<JsonObject>().FirstOrDefault(Relation => Normalised((string?)Relation["relation_vat"] ?? "") is var Vat && (Vat == Country + Digits || Country == HomeCountry && Vat == Digits)) : null;
		var Address = Known == null ? null : Call.State.Table("RelationsAddresses").OfType<JsonObject>().FirstOrDefault(Row => (int?)Row["address_relationId"] == (int?)Known["relation_relationId"]);
		return new JsonObject
		{
			["valid"] = Valid,
			["companyname"] = (string?)Known?["relation_vatViesCompanyname"] ?? (string?)Known?["relation_companyname"] ?? "",
			["address"] = (string?)Known?["relation_vatViesAddress"] ?? (Address == null ? "" : $"{Address["address_street"]} {Address["address_housenumber"]}, {Address["address_zipcode"]} {Address["address_city"]}"),
			["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
			["intraCommunity"] = Valid && Country != HomeCountry
		};
	}

	static string Normalised(string Vat) => Regex.Replace(Vat, @"[\s.\-]", "").ToUpperInvariant();

	static bool CheckDigitsHold(string Country, string Digits)
	{
		int Digit(int Index) => Digits[Index] - '0';
		switch (Country)
		{
			case "BE" when Regex.IsMatch(Digits, @"^[01]\d{9}$"):
				return 97 - long.Parse(Digits[..8]) % 97 == int.Parse(Digits[8..]);
			case "NL" when Regex.IsMatch(Digits, @"^\d{9}B\d{2}$"):
				// The old numbers pass the eleven test, the newer ones ISO 7064 MOD 97-10 over "NL" + number.
				var Sum = Enumerable.Range(0, 8).Sum(Index => Digit(Index) * (9 - Index)) - Digit(8);
				var Letters = string.Concat(("NL" + Digits).Select(Character => char.IsLetter(Character) ? (Character - 'A' + 10).ToString() : Character.ToString()));
				return Sum % 11 == 0 || System.Numerics.BigInteger.Parse(Letters) % 97 == 1;
			case "DE" when Regex.IsMatch(Digits, @"^\d{9}$"):
				// ISO 7064 MOD 11,10.
				var Product = 10;
				for (var Index = 0; Index < 8; Index++)
				{
					var Step = (Digit(Index) + Product) % 10;
					Product = (Step == 0 ? 10 : Step) * 2 % 11;
				}
				return (11 - Product) % 10 == Digit(8);
			case "FR" when Regex.IsMatch(Digits, @"^\d{11}$"):
				return int.Parse(Digits[..2]) == (12 + 3 * (long.Parse(Digits[2..]) % 97)) % 97;
			case "LU" when Regex.IsMatch(Digits, @"^\d{8}$"):
				return int.Parse(Digits[..6]) % 89 == int.Parse(Digits[6..]);
			default:
				return false;
		}
	}

	/// <summary>
	/// [relation]: stores the relation the till saved (its relation_*, address_* and person_*
	/// fields) and answers its id; a relation without an id, or one the platform does not know,
	/// is added with a new one.
	/// </summary>
	[Function("syncRelation")]
	public static JsonNode? SyncRelation(PlatformCall Call)
	{
		Call.Device(Call.State.Devices());
		var Relation = Call.Parameter(0)!.AsObject();
		var Relations = Call.State.Table("Relations");
		var Id = (int?)Relation["relation_relationId"] ?? 0;
		if (!Relations.Any(Row => (int?)Row!["relation_relationId"] == Id))
		{
			Id = Relations.Count == 0 ? 1 : Relations.Max(Row => (int?)Row!["relation_relationId"] ?? 0) + 1;
		}
		Store(Call, "Relations", "relation_", "relation_relationId", Id, "relation_relationId", Relation);
		Store(Call, "RelationsAddresses", "address_", "address_relationId", Id, "address_addressId", Relation);
		Store(Call, "RelationsPersons", "person_", "person_relationId", Id, "person_personId", Relation);
		return Id;
	}

	/// <summary>Writes the relation's fields of one table into the relation's first row there (a new row if it has none).</summary>
	static void Store(PlatformCall Call, string Table, string Prefix, string RelationColumn, int RelationId, string Key, JsonObject Relation)
	{
		var Columns = Call.State.Structure()[Table]!.AsObject();
		var Rows = Call.State.Table(Table);
		var Row = Rows.OfType<JsonObject>().Where(Row => (int?)Row[RelationColumn] == RelationId).OrderBy(Row => (int?)Row[Prefix + "priority"] ?? 1).FirstOrDefault();
		if (Row == null)
		{
			Row = new JsonObject { [Key] = Rows.Count == 0 ? 1 : Rows.Max(Row => (int?)Row![Key] ?? 0) + 1 };
			Rows.Add(Row);
		}
		foreach (var (Field, Value) in Relation)
		{
			if (Field.StartsWith(Prefix) && Field != Key && Columns.ContainsKey(Field))
			{
				Row[Field] = Value?.DeepClone();
			}
		}
		Row[RelationColumn] = RelationId;
		Call.State.SaveTable(Table, Rows);
	}
}
