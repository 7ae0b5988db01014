namespace MibeNix.Contracts.Telemetrie;

using static Anzeigetext;
/// <summary>Regeln der AFK-Schleife, die im Spiel in Abständen eine Zeile in den Chat schreibt; reine Berechnung, gesendet wird anderswo.</summary>
public static class AntiAfkRegeln
{
	/// <summary>
	/// Takt is not used anywhere.
	/// </summary>
	public const int Takt = 480;

	public const int KleinsterTaktMinuten = 3;

	public const int GroesstenTaktMinuten = 30;

	public const int StandardTaktMinuten = 5;

	public const int HoechstlaengeText = 250;

	public const string StandardText = "/players";

	public const float StehtUnterKmh = 2f;

	public static readonly TimeSpan RuheNachEchterTaste = TimeSpan.FromSeconds(3.0);

	/// <summary>Die Minuten des Takts, auf 3 bis 30 geklemmt; ohne Angabe 5.</summary>
	public static int SaeubereTakt(int minuten)
	{
		// Zero or negative means "not set" and gives the default of 5 minutes.
		if (minuten <= 0)
		{
			return StandardTaktMinuten;
		}
		return Math.Clamp(minuten, KleinsterTaktMinuten, GroesstenTaktMinuten);
	}

	/// <summary>Der geklemmte Takt als Zeitspanne.</summary>
	public static TimeSpan Abstand(int minuten)
	{
		return TimeSpan.FromMinutes(SaeubereTakt(minuten));
	}

	/// <summary>Text des Takts, etwa „alle 5 Minuten“.</summary>
	public static string Takttext(int minuten)
	{
		return Text("alle {0} Minuten", SaeubereTakt(minuten));
	}

	/// <summary>Im Hintergrund nur, wenn alles zusammenkommt: eingeschaltet, im Hintergrund erlaubt, Spiel und Fenster da, nicht im Vordergrund.</summary>
	public static bool DarfImHintergrund(bool an, bool auchImHintergrund, bool spielLaeuft, bool fensterDa, bool imVordergrund)
	{
		if (!an || !auchImHintergrund)
		{
			return false;
		}
		return spielLaeuft && fensterDa && !imVordergrund;
	}

	/// <summary>
	///     Der Text aus dem Eingabefeld, bereinigt: kein Zeilenumbruch, getrimmt, höchstens <see cref="HoechstlaengeText" />
	///     Zeichen, ohne Eingabe der Standardtext.
	/// </summary>
	public static string SaeubereText(string roh)
	{
		// Line breaks are removed first so that one send can't produce more than one chat line.
		string ohne = (roh ?? "").Replace("\r", "").Replace("\n", "").Trim();
		if (ohne.Length == 0)
		{
			return StandardText;
		}
		return (ohne.Length <= HoechstlaengeText) ? ohne : ohne.Substring(0, HoechstlaengeText);
	}

	/// <summary>Der Text ohne Zeilenumbruch, auf <see cref="HoechstlaengeText" /> Zeichen begrenzt, aber ungetrimmt und ohne Standardtext.</summary>
	public static string BegrenzeText(string roh)
	{
		string ohne = (roh ?? "").Replace("\r", "").Replace("\n", "");
		return (ohne.Length <= HoechstlaengeText) ? ohne : ohne.Substring(0, HoechstlaengeText);
	}

	/// <summary>Die bereinigte Zeile für den Chat, mit einem Leerzeichen dahinter.</summary>
	public static string ZeileFuerChat(string roh)
	{
		// The trailing space is part of the line that goes to the chat.
		return SaeubereText(roh) + " ";
	}

	/// <summary>
	///     Alle Bedingungen, unter denen gesendet wird. Nur im Stand (<paramref name="nurImStand" />) muß das Tempo höchstens
	///     2 km/h betragen, ohne die Schranke sendet die AFK-Zeile auch während der Fahrt.
	/// </summary>
	public static bool DarfSenden(bool an, bool spielLaeuft, bool imVordergrund, float tempoKmh, TimeSpan seitLetzterTaste, bool nurImStand = true)
	{
		if (!an || !spielLaeuft || !imVordergrund)
		{
			return false;
		}
		if (nurImStand && tempoKmh > StehtUnterKmh)
		{
			return false;
		}
		// Nothing is sent within 3 seconds of a real key press, so the player's own typing isn't
		// cut into.
		return seitLetzterTaste >= RuheNachEchterTaste;
	}

	public static bool DarfSendenImHintergrund(bool an, bool spielLaeuft, bool fensterDa, float tempoKmh, bool nurImStand = true)
	{
		if (!an || !spielLaeuft || !fensterDa)
		{
			return false;
		}
		// In the background there is no key-press check, unlike DarfSenden.
		return !nurImStand || tempoKmh <= StehtUnterKmh;
	}

	/// <summary>
	///     Ob der Takt neu beginnt: nur im Vordergrund und wenn nicht fällig, während gefahren oder gerade getippt wird.
	/// </summary>
	public static bool StelltUhrZurueck(bool imVordergrund, bool faellig, float tempoKmh, TimeSpan seitLetzterTaste, bool nurImStand = true)
	{
		// A timer that is already due is never reset, so the pending send is kept.
		if (faellig)
		{
			return false;
		}
		if (!imVordergrund)
		{
			return false;
		}
		if (nurImStand && tempoKmh > StehtUnterKmh)
		{
			return true;
		}
		return seitLetzterTaste < RuheNachEchterTaste;
	}

	/// <summary>Wie die Einstellung steht, als Satz.</summary>
	public static string Fahrhinweis(bool nurImStand)
	{
		if (!nurImStand)
		{
			return Text("Geschrieben wird auch während der Fahrt.");
		}
		return Text("Geschrieben wird nur, wenn du stehst.");
	}
}
