/*
 * Finds the running game process, opens it for reading and writing, and walks its in-memory list
 * of bus stops to collect every offer and the city each stop lies in. From those offers it builds
 * a table of real legs between consecutive cities. It estimates missing legs from straight-line
 * distance when coordinates are known. It then overwrites the roomiest fitting offer at the start
 * city with the requested stops and leg values. Every address is derived from the one version
 * record matching the game's product version, and cities travel as base-38 numbers packed by
 * Kuerzel and unpacked by Klartext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace MibeNix.Services;

/// <summary>
/// Legt eine fertige Bustour als Vertrag ins Spiel und lässt sie sich nach ihrer echten Strecke
/// umrechnen.
/// </summary>
public static class Linienleger
{

	/// <summary>Eine Spielfassung, in der die Stellen stehen.</summary>
	private sealed record Fassung(
		string Spiel, long Angebot, long Haltestelle, long Wirtschaft, int Haltestellenliste);

	/// <summary>
	/// Each record pairs a game product version with the offsets for that build; Lege refuses to
	/// run when the running version matches none, so a new build needs a new entry here.
	/// </summary>
	private static readonly Fassung[] Fassungen =
	[
		new("1.62.3.3", 36_701_968, 36_702_064, 51_030_272, 0x1D68),
	];

	/// <summary>Die Felder eines Angebots: Halte, Kilometer, Zeiten, Fähren und Grundzeiten.</summary>
	private static readonly int[] AngebotFelder = [40, 80, 120, 160, 200];

	/// <summary>Die Art, unter der ein Halt als Stadt eingetragen wird.</summary>
	private static readonly ulong StadtArt = Kuerzel("city");

	/// <summary>Von einem Angebot zu seiner Klasse.</summary>
	private const int AngebotQuelle = 24;
	/// <summary>Von einem Angebot zum Block seiner Halte.</summary>
	private const int AngebotHalte = 40;
	/// <summary>Von einem Feld zu seiner Länge und zu seinem Platz.</summary>
	private const int FeldAnzahl = 8, FeldPlatz = 16;

	/// <summary>Von einer Haltestelle zur Stadt, in der sie liegt.</summary>
	private const int HaltestelleStadt = 16, StadtKuerzel = 72;
	/// <summary>Von einer Haltestelle zur Liste ihrer Angebote.</summary>
	private const int HaltestelleAngebote = 112, HaltestelleAngebotszahl = 120;
	/// <summary>Von einem Angebot zu seiner Abfahrt in Minuten.</summary>
	private const int AngebotAbfahrt = 232;

	/// <summary>So viele Halte hat eine Tour höchstens.</summary>
	private const int HalteHoechstens = 12;

	/// <summary>Das Spiel hält alle Haltestellen in einer Liste; so viele lässt die App zu.</summary>
	private const int HaltestellenHoechstens = 5000;

	/// <summary>So viele Angebote liest die App je Haltestelle höchstens.</summary>
	private const int AngeboteJeHaltestelle = 64;

	/// <summary>
	/// The Win32 access rights for querying, reading, writing and memory operations, combined by
	/// bitwise or into one handle in Lege.
	/// </summary>
	internal const int Abfragen = 0x400, Lesen = 0x10, Schreiben = 0x20, Bedienen = 0x8;

	[DllImport("kernel32.dll", SetLastError = true)]
	internal static extern nint OpenProcess(int zugriff, bool erben, int prozess);

	/// <summary>
	/// Lies ignores the result and byte count, so a failed read leaves the fresh buffer zeroed,
	/// which the callers' zero checks then treat as absent.
	/// </summary>
	[DllImport("kernel32.dll")]
	private static extern bool ReadProcessMemory(
		nint prozess, nint adresse, byte[] puffer, int laenge, out nint gelesen);

	/// <summary>
	/// Used only by Schreibe to overwrite offer arrays and their counts in the game's memory.
	/// </summary>
	[DllImport("kernel32.dll")]
	internal static extern bool WriteProcessMemory(
#pragma warning disable RCS1163
		nint prozess, nint adresse, byte[] puffer, int laenge, out nint geschrieben);
#pragma warning restore RCS1163

	[DllImport("kernel32.dll")]
	internal static extern bool CloseHandle(nint griff);

	/// <summary>Wie das Spiel einen Kürzel liest: Ziffern zur Basis 38, die niedrigste zuerst.</summary>
	public static string Klartext(ulong wert)
	{
		// Each pass peels off the lowest base-38 digit, so characters come out in the order
		// Kuerzel consumed them; zero gives an empty string.
		var worte = new StringBuilder();
		while (wert > 0)
		{
			var ziffer = (int)(wert % 38);
			wert /= 38;
			// Digits 1–10 map to '0'–'9', 11–36 to 'a'–'z', 37 to underscore; for example 467
			// gives 11 ('a'), then 12 ('b'), so "ab".
			worte.Append(ziffer switch { >= 1 and <= 10 => (char)('0' + ziffer - 1), >= 11 and <= 36 => (char)('a' + ziffer - 11), 37 => '_', _ => '?' });
		}
		return worte.ToString();
	}

	/// <summary>Liest einen Haltkürzel ein (Kleinbuchstaben, Ziffern und Unterstrich).</summary>
	public static ulong Kuerzel(string text)
	{
		// stelle is the place value 38^k of the k-th character, so the first character is the
		// lowest digit: "ab" packs to 11*1 + 12*38 = 467.
		ulong wert = 0, stelle = 1;
		foreach (var zeichen in text.Trim().ToLowerInvariant())
		{
			var ziffer = zeichen is >= 'a' and <= 'z' ? zeichen - 'a' + 11
				: zeichen is >= '0' and <= '9' ? zeichen - '0' + 1
				: zeichen is '_' ? 37 : -1;
			// Any other character, including an inner space, makes the whole token 0, which Lege
			// treats as an unknown city; blank text also gives 0.
			if (ziffer < 0)
				return 0;
			wert += (ulong)ziffer * stelle;
			stelle *= 38;
		}
		return wert;
	}

	/// <summary>Legt Tour an.</summary>
	/// <param name="alleOrte">Für die Schätzung nach Luftlinie; ohne sie sind fehlende Abschnitte ein Fehler.</param>
	public static Linienergebnis Lege(Haltort start, IReadOnlyList<Haltort> ziele,
		IReadOnlyList<Haltort>? alleOrte = null)
	{
		// Checks needing no game access come first: one to HalteHoechstens stops, and every token
		// of start and stops must pack to a nonzero number.
		if (ziele.Count == 0)
			return new Linienergebnis(false, "Die Tour braucht ein Ziel.");
		if (ziele.Count > HalteHoechstens)
			return new Linienergebnis(false, "Die Tour hat zu viele Halte.");
		if (new[] { start }.Concat(ziele).Any(ort => Kuerzel(ort.Token) == 0))
		{
			return new Linienergebnis(false, "Eine Stadt der Tour kennt das Spiel nicht.");
		}

		// Only the first matching process is used, but every returned Process is disposed in the
		// outer finally.
		var prozesse = Process.GetProcessesByName("eurotrucks2");
		try
		{
			if (prozesse.Length == 0)
				return new Linienergebnis(false,
					"ETS2 läuft gerade nicht. Starte das Spiel und lade deinen Spielstand.");

			var prozess = prozesse[0];
			ProcessModule? hauptmodul;
			// Reading another process's main module can throw Win32Exception when access is
			// denied; that becomes a user hint instead of propagating.
			try { hauptmodul = prozess.MainModule; }
			catch (Win32Exception)
			{
				return new Linienergebnis(false,
					"Die App kommt nicht an das Spiel heran. Läuft ETS2 vielleicht als Administrator?");
			}
			if (hauptmodul is null)
				return new Linienergebnis(false, "Die App kommt nicht an das Spiel heran.");

			// The version must match a Fassung exactly; a missing version becomes the empty string
			// and matches none.
			var version = hauptmodul.FileVersionInfo.ProductVersion ?? "";
			var fassung = Fassungen.FirstOrDefault(fassung => fassung.Spiel == version);
			if (fassung is null)
				return new Linienergebnis(false,
					$"Die Spielversion {version} kennt die App noch nicht. " +
					"Nach einem Spielupdate dauert die Anpassung ein wenig.");

			// Every offset in Fassung is added to this module base address.
			var basis = hauptmodul.BaseAddress.ToInt64();
			var zugriff = OpenProcess(Lesen | Schreiben | Bedienen | Abfragen, false, prozess.Id);
			if (zugriff == nint.Zero)
				return new Linienergebnis(false, "Die App kommt nicht an das Spiel heran.");
			try
			{
				// A null alleOrte becomes an empty list, leaving no coordinates and no scale, so
				// every missing leg becomes an error.
				return Lege(zugriff, basis, fassung, start, ziele, alleOrte ?? Array.Empty<Haltort>());
			}
			finally
			{
				// The handle is closed even when the inner Lege throws or returns early.
				CloseHandle(zugriff);
			}
		}
		finally
		{
			foreach (var prozess in prozesse)
				prozess.Dispose();
		}
	}

	private static Linienergebnis Lege(nint zugriff, long basis, Fassung fassung,
		Haltort start, IReadOnlyList<Haltort> ziele, IReadOnlyList<Haltort> alleOrte)
	{
		// An object counts as an offer only when its first eight bytes equal this address.
		var angebotsklasse = basis + fassung.Angebot;
		var haltestellen = Haltestellen(zugriff, basis, fassung);
		if (haltestellen.Count == 0)
			return new Linienergebnis(false,
				"Die Bushaltestellen im Spiel sind nicht zu finden. Ist ein Spielstand geladen?");
		// Offers of all stops are gathered to learn every leg the game itself has routed.
		var angebote = haltestellen
			.SelectMany(stelle => Angebote(zugriff, stelle, angebotsklasse))
			.ToList();

		// Jedes Angebot sagt, an welcher Haltestelle es steht, und jede Haltestelle ihren Stadtkürzel.
		var verbindung = new Dictionary<long, ulong>();
		// Maps each stop's address to its city number; stops with a zero city pointer are left
		// out, and offers there are later skipped.
		foreach (var stelle in haltestellen)
		{
			var stadt = Zahl(zugriff, stelle + HaltestelleStadt);
			if (stadt != 0)
				verbindung[stelle] = (ulong)Zahl(zugriff, stadt + StadtKuerzel);
		}

		// Each offer lists its stops in order after the stop owning it, so consecutive pairs give
		// city-to-city legs; TryAdd keeps the first leg seen for a pair.
		var ketten = new Dictionary<(ulong von, ulong nach), Abschnitt>();
		foreach (var angebot in angebote)
		{
			if (!verbindung.TryGetValue(Zahl(zugriff, angebot + AngebotQuelle), out var voraus))
				continue;
			var inhalt = LiesAngebot(zugriff, angebot);
			if (inhalt is null) continue;
			for (var i = 0; i < inhalt.Halte.Length; i++)
			{
				ketten.TryAdd((voraus, inhalt.Halte[i]),
					new Abschnitt(inhalt.Km[i], inhalt.Zeiten[i], inhalt.Faehren[i], inhalt.Grundzeiten[i]));
				// The next leg starts where this one ended: start A with stops B and C yields
				// (A,B), then (B,C).
				voraus = inhalt.Halte[i];
			}
		}

		// Only places with coordinates are indexed; for a duplicated token the first place wins.
		var lage = alleOrte.Where(ort => ort.HatLage)
			.GroupBy(ort => Kuerzel(ort.Token)).ToDictionary(gruppe => gruppe.Key, gruppe => gruppe.First());
		// The scale is fitted from legs whose ends both have coordinates, pairing straight-line
		// distance with the real leg; a null result disables estimation.
		var massstab = Massstab.Aus(ketten
			.Where(paar => lage.ContainsKey(paar.Key.von) && lage.ContainsKey(paar.Key.nach))
			.Select(paar => (Massstab.Luftlinie(lage[paar.Key.von], lage[paar.Key.nach]), paar.Value)));

		var startKuerzel = Kuerzel(start.Token);
		// The first stop whose city matches becomes the start stop; when none matches, the default
		// pair has key 0.
		var startstelle = verbindung.FirstOrDefault(paar => paar.Value == startKuerzel).Key;
		if (startstelle == 0)
			return new Linienergebnis(false, $"In {start.Name} gibt es im Spiel keine Bushaltestelle.");

		var teilstrecken = new List<Abschnitt>();
		var geschaetzt = 0;
		var stand = start;
		// Legs are resolved in tour order; a real leg wins over an estimate, and a pair with
		// neither aborts before anything is written.
		foreach (var ziel in ziele)
		{
			if (ketten.TryGetValue((Kuerzel(stand.Token), Kuerzel(ziel.Token)), out var echt))
				teilstrecken.Add(echt);
			else if (massstab is not null && stand.HatLage && ziel.HatLage)
			{
				teilstrecken.Add(massstab.Schaetze(Massstab.Luftlinie(stand, ziel)));
				geschaetzt++;
			}
			else
				return new Linienergebnis(false,
					$"Für {stand.Name} nach {ziel.Name} kennt die App gerade keine Strecke. " +
					"Nimm einen Halt dazwischen oder eine andere Reihenfolge.");
			stand = ziel;
		}

		// Offers are read again at the start stop so the one overwritten is an offer standing
		// there.
		var startangebote = Angebote(zugriff, startstelle, angebotsklasse);
		if (startangebote.Count == 0)
			return new Linienergebnis(false, $"In {start.Name} stehen gerade keine Busverträge.");

		// An offer qualifies only if all five arrays have room for at least as many entries as the
		// tour has stops; among those, the largest stop array wins, and none gives 0.
		var frei = startangebote
			.Where(angebot => AngebotFelder.All(feld => Zahl(zugriff, angebot + feld + FeldPlatz) >= ziele.Count))
			.OrderByDescending(angebot => Zahl(zugriff, angebot + AngebotHalte + FeldPlatz))
			.FirstOrDefault();
		if (frei == 0)
			return new Linienergebnis(false,
				$"In {start.Name} ist gerade kein Vertrag mit genug Platz für {ziele.Count} Halte frei.");

		// Writing happens only after every leg is known, so a failed tour leaves the game's offers
		// untouched.
		Schreibe(zugriff, frei, ziele, teilstrecken);

		// The departure is a 32-bit count of minutes; 485 prints as 08:05.
		var abfahrt = BitConverter.ToInt32(Lies(zugriff, frei + AngebotAbfahrt, 4), 0);
		var hinweis = geschaetzt switch
		{
			0 => "",
			1 => " Ein Abschnitt ist geschätzt.",
			_ => $" {geschaetzt} Abschnitte sind geschätzt."
		};
		return new Linienergebnis(true,
			$"Deine Tour liegt jetzt in {start.Name} unter Verträge, Abfahrt {abfahrt / 60:00}:{abfahrt % 60:00}, " +
			$"{teilstrecken.Sum(abschnitt => abschnitt.Km)} km.{hinweis}");
	}

	/// <summary>Was ein gelesenes Angebot hergibt.</summary>
	private sealed record Angebotsinhalt(ulong[] Halte, int[] Km, int[] Zeiten, int[] Faehren, int[] Grundzeiten);

	/// <summary>
	/// Returns null when the stop count lies outside 1 to HalteHoechstens or any of the five arrays
	/// has a different count, so such an offer adds no legs.
	/// </summary>
	private static Angebotsinhalt? LiesAngebot(nint zugriff, long angebot)
	{
		var anzahl = Zahl(zugriff, angebot + AngebotHalte + FeldAnzahl);
		if (anzahl is < 1 or > HalteHoechstens)
			return null;
		if (AngebotFelder.Any(feld => Zahl(zugriff, angebot + feld + FeldAnzahl) != anzahl))
			return null;
		var n = (int)anzahl;
		// Each stop entry is 16 bytes with the city number in its second eight bytes, the layout
		// Schreibe writes.
		var halte = Lies(zugriff, Zahl(zugriff, angebot + AngebotHalte), n * 16);
		int[] Feld(int feld)
		{
			// Each value array holds n 32-bit integers at the address stored in that field.
			var daten = Lies(zugriff, Zahl(zugriff, angebot + feld), n * 4);
			return Enumerable.Range(0, n).Select(i => BitConverter.ToInt32(daten, i * 4)).ToArray();
		}
		return new Angebotsinhalt(Enumerable.Range(0, n)
			.Select(i => BitConverter.ToUInt64(halte, i * 16 + FeldAnzahl)).ToArray(), Feld(80), Feld(HaltestelleAngebotszahl), Feld(160), Feld(200));
	}

	/// <summary>Schreibt alle fünf Felder und ihre Haltezahl ins Angebot.</summary>
	private static void Schreibe(nint zugriff, long angebot, IReadOnlyList<Haltort> ziele, IReadOnlyList<Abschnitt> kette)
	{
		// Each stop becomes 16 bytes: the packed type "city", then the packed city number.
		var halte = ziele.SelectMany(ziel => BitConverter.GetBytes(StadtArt).Concat(BitConverter.GetBytes(Kuerzel(ziel.Token)))).ToArray();
		byte[] Werte(Func<Abschnitt, int> wert) =>
			kette.SelectMany(abschnitt => BitConverter.GetBytes(wert(abschnitt))).ToArray();

		// Block order must match AngebotFelder: stops, then km, time, ferry and base time.
		var bloecke = new[] { halte, Werte(a => a.Km), Werte(a => a.Zeit), Werte(a => a.Faehre), Werte(a => a.Grundzeit) };
		for (var i = 0; i < AngebotFelder.Length; i++)
		{
			var feld = angebot + AngebotFelder[i];
			// Data goes to the address the field already points to, which is why Lege first checks
			// its room; then the count is set to the number of stops.
			WriteProcessMemory(zugriff, (nint)Zahl(zugriff, feld), bloecke[i], bloecke[i].Length, out _);
			WriteProcessMemory(zugriff, (nint)(feld + FeldAnzahl), BitConverter.GetBytes((long)ziele.Count), 8, out _);
		}
	}

	/// <summary>Über die Haltestellenliste des Spiels.</summary>
	private static List<long> Haltestellen(nint zugriff, long basis, Fassung fassung)
	{
		// Follows a pointer at a version-specific offset, then reads the list pointer and its
		// count eight bytes later; a zero pointer or a count outside 1 to HaltestellenHoechstens
		// yields an empty list.
		var wirtschaft = Zahl(zugriff, basis + fassung.Wirtschaft);
		if (wirtschaft == 0)
			return new List<long>();
		var liste = Zahl(zugriff, wirtschaft + fassung.Haltestellenliste);
		var anzahl = Zahl(zugriff, wirtschaft + fassung.Haltestellenliste + 8);
		if (liste == 0 || anzahl is < 1 or > HaltestellenHoechstens)
			return new List<long>();
		var eintraege = Lies(zugriff, liste, (int)anzahl * 8);
		var klasse = basis + fassung.Haltestelle;
		// Entries are kept only when nonzero and their first eight bytes equal the stop class
		// address.
		return Enumerable.Range(0, (int)anzahl)
			.Select(i => BitConverter.ToInt64(eintraege, i * 8))
			.Where(stelle => stelle != 0 && Zahl(zugriff, stelle) == klasse)
			.ToList();
	}

	private static List<long> Angebote(nint zugriff, long stelle, long angebotsklasse)
	{
		// Same pattern as Haltestellen: pointer and count on the stop, count capped at
		// AngeboteJeHaltestelle, entries kept only when their class matches.
		var liste = Zahl(zugriff, stelle + HaltestelleAngebote);
		var anzahl = Zahl(zugriff, stelle + HaltestelleAngebotszahl);
		if (liste == 0 || anzahl is < 1 or > AngeboteJeHaltestelle)
			return new List<long>();
		var eintraege = Lies(zugriff, liste, (int)anzahl * 8);
		return Enumerable.Range(0, (int)anzahl)
			.Select(i => BitConverter.ToInt64(eintraege, i * 8))
			.Where(angebot => angebot != 0 && Zahl(zugriff, angebot) == angebotsklasse)
			.ToList();
	}

	internal static byte[] Lies(nint zugriff, long adresse, int laenge)
	{
		var puffer = new byte[laenge];
		ReadProcessMemory(zugriff, (nint)adresse, puffer, laenge, out _);
		return puffer;
	}

	/// <summary>
	/// Reads eight bytes as one 64-bit value, used for both pointers and counts.
	/// </summary>
	internal static long Zahl(nint zugriff, long adresse) => BitConverter.ToInt64(Lies(zugriff, adresse, 8), 0);
}
