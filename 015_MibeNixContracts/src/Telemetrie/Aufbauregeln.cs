namespace MibeNix.Contracts.Telemetrie;

using static Anzeigetext;
// Aufbauregeln<para>
//
// Die Art des Aufbaus wird hier erkannt: aus dem Namen, den ein Mensch dem Profil gibt,
// und aus der Kennung, die das Spiel für den Aufbau liefert. Gesucht wird nach Teilworten,
// die Tabellen werden der Reihe nach geprüft, der erste Treffer zählt.</para>
public static class Aufbauregeln
{
	public const string Plane = "plane";

	public const string Koffer = "koffer";

	public const string Kuehl = "kuehl";

	public const string Flach = "flach";

	public const string Container = "container";

	public const string Tief = "tief";

	public const string Tank = "tank";

	public const string Silo = "silo";

	public const string Holz = "holz";

	public const string Kipper = "kipper";

	public const string Vieh = "vieh";

	public const string Auto = "auto";

	private static readonly HashSet<string> Bekannt = new HashSet<string>
	{
		"plane", "koffer", "kuehl", "flach", "container", "tief", "tank", "silo", "holz", "kipper",
		"vieh", "auto"
	};

	/// <summary>
	///     Suchworte in der Spielvokabel, in der Reihenfolge, in der sie geprüft werden.
	/// </summary>
	private static readonly (string Art, string[] Worte)[] Spielworte = new[]
	{
		("auto", new[] { "car_trans", "cartrans", "autotrans" }),
		("kuehl", new[] { "refriger", "reefer", "cool", "frigo", ".sko", ".sri" }),
		("koffer", new[] { "dryvan", "dry_van", "insulated", "dryliner", "boxliner", "paperliner" }),
		("container", new[] { "container", "boxcarrier", ".port" }),
		("tief", new[] { "lowbed", "lowloader", "lowboy", "gooseneck", "dropdeck", "stepframe", "overweight", "oversize" }),
		("silo", new[] { "silo", "bulk", "hopper", "feldbinder.kip" }),
		("tank", new[] { "tank", "cistern", "fuel", "chem", "feldbinder.tsa", "feldbinder.eut" }),
		("holz", new[] { "log", "timber", "wood" }),
		("kipper", new[] { "dump", "tipper", "kipper", "scrap", "aggregat" }),
		("vieh", new[] { "livestock", "cattle" }),
		("flach", new[] { "flatbed", "dropside", "slidepost", "flat" }),
		("plane", new[] { "curtain", "profiliner", "cargo", ".scs", "box" })
	};

	/// <summary>Suchworte im Profilnamen, den Menschen schreiben.</summary>
	private static readonly (string Art, string[] Worte)[] Namensworte = new[]
	{
		("kuehl", new[] { "kühl", "kuehl", "reefer" }),
		("koffer", new[] { "koffer", "dry van" }),
		("container", new[] { "container" }),
		("tief", new[] { "tieflader", "lowboy", "lowbed" }),
		("silo", new[] { "silo", "hopper" }),
		("tank", new[] { "tank" }),
		("holz", new[] { "holz", "log" }),
		("kipper", new[] { "kipp" }),
		("vieh", new[] { "vieh", "livestock" }),
		("auto", new[] { "autotransport", "car transport" }),
		("flach", new[] { "flachbett", "flatbed", "pritsche" }),
		("plane", new[] { "plane", "curtain" })
	};

	/// <summary>Die Art aus Profilname und Spielkennung, der Aufbau voran.</summary>
	public static string Art(string aufbau, string kennung)
	{
		// Both inputs are searched with the game vocabulary, not with Namensworte.
		string nachName = Suche(aufbau, Spielworte);
		// The trailer name wins; the ID is checked only when the name gives no match.
		if (nachName.Length <= 0)
		{
			return Suche(kennung, Spielworte);
		}
		return nachName;
	}

	/// <summary>Die Art aus einem Profilnamen allein, dort, wo keine Spielkennung bekannt ist.</summary>
	public static string AusName(string name)
	{
		string gefunden = Suche(name, Namensworte);
		if (gefunden.Length <= 0)
		{
			return Suche(name, Spielworte);
		}
		return gefunden;
	}

	/// <summary>Eine bekannte Art, sonst leer.</summary>
	public static string Gueltig(string art)
	{
		string sauber = (art ?? "").Trim();
		if (!Bekannt.Contains(sauber))
		{
			return "";
		}
		return sauber;
	}

	/// <summary>Jeder Eintrag der Liste wird geprüft, ein unbekannter bleibt leer; mehr als zehn Einträge ergeben eine leere Liste.</summary>
	public static string Liste(string roh)
	{
		string[] teile = (roh ?? "").Split(',');
		// More than ten entries are rejected as a whole instead of being cut short.
		if (teile.Length > 10)
		{
			return "";
		}
		return string.Join(",", teile.Select(Gueltig));
	}

	private static string Suche(string text, (string Art, string[] Worte)[] tabelle)
	{
		// Matching is by substring on lowercase text, so the search words must be written in
		// lowercase.
		string klein = (text ?? "").Trim().ToLowerInvariant();
		if (klein.Length == 0)
		{
			return "";
		}
		foreach (var (art, worte) in tabelle)
		{
			if (worte.Any(wort => klein.Contains(wort, StringComparison.Ordinal)))
			{
				return art;
			}
		}
		return "";
	}
}
