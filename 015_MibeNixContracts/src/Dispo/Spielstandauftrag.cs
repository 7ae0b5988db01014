using System;
using System.Globalization;

namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Ein Frachtauftrag mit Herkunft, Ziel, Strecke und den Plaetzen, an denen geladen
/// und abgeladen wird.
///
/// <para>
/// Ein Auftrag ist unveraenderlich – eine <b>record</b>.
/// </para>
///
/// <para>
/// Die drei Platzfelder: der <b>Ladeplatz</b>, an dem aufgenommen wird, der
/// <b>Abladeplatz</b> am Ziel und der <b>Abladeplatzmittel</b>. Mitfrachten sind
/// weitere Frachten am Ziel.
/// </para>
///
/// </summary>
public sealed record Spielstandauftrag(int EtappeId
	, int Spiel
	, Ladungsart Ladung
	, string Fracht
	, string Frachttoken
	, string Firma
	, string Stadt
	, string Firmentoken
	, string Stadttoken
	, string Zielfirma
	, string Zielstadt
	, string Zielfirmentoken
	, string Zielstadttoken
	, int Km
	, Spielplatz Ladeplatz = null
	, Spielplatz Abladeplatz = null
	, Spielplatz Abladeplatzmittel = null
	, Frachtfassung[] Fassungen = null
	, decimal? Tonnen = null
	, decimal? EinheitKg = null
	, string[] Mitfrachten = null)
{
	/// <summary>Eigene Ladung kann dieser Auftrag nur mit beidseitig verzeichnetem Platz
	/// sein.</summary>
	public bool KannEigenen => Ladeplatz is not null && Abladeplatz is not null;

	/// <summary>Sammelauftrag: mindestens eine Mitfracht ist verzeichnet.</summary>
	public bool IstSammelladung => Mitfrachten is { Length: > 0 };
}

/// <summary>
/// Eine Fassung der Fracht: Token, Ladungsart, Ladeplatz, Aufbauten und Mengeneinheit.
/// </summary>
public sealed record Frachtfassung(string Token
	, Ladungsart Ladung
	, Spielplatz Ladeplatz
	, string Aufbauten = ""
	, decimal? EinheitKg = null);

/// <summary>
/// Eine Ladungsmasse als Stueckzahl einer Einheit.
///
/// <para>
/// Stueckzahl = Masse / Einheit, gerundet, geklemmt in <c>[1..999]</c>. Fehlt entweder
/// Zahl oder Teiler, bleibt die Vorlage.
/// </para>
/// </summary>
public static class Ladungsgewicht
{
	/// <summary>Die Grenze je Fracht.</summary>
	public const int HoechstensStueck = 999;

	/// <summary>Die Stueckzahl aus der Masse; <paramref name="vorlage"/> gilt bei
	/// fehlender oder untauglicher Mengeneinheit.</summary>
	public static string Stueckzahl(decimal? tonnen, decimal? einheitKg, string vorlage)
	{
		// The template is returned whenever the mass or the unit is missing, zero or negative, so
		// a division by zero can never happen.
		if (tonnen is not { } ton || ton <= 0 || einheitKg is not { } kg || kg <= 0)
			return vorlage;
		// Tonnes are turned into kilograms before dividing by the unit mass, and a midpoint rounds
		// up: 2.5 t at 1000 kg per piece gives 2.5, which becomes 3. The int cast has no overflow
		// guard, so a very large ratio can fail before the clamp is reached.
		var stueck = (int)Math.Round(ton * 1000m / kg, MidpointRounding.AwayFromZero);
		// Any positive mass yields at least one piece, even when it rounds to zero, and large
		// ratios stop at 999. The invariant culture keeps the number free of group separators
		// whatever culture the host runs under.
		return Math.Clamp(stueck, 1, HoechstensStueck).ToString(CultureInfo.InvariantCulture);
	}
}

/// <summary>
/// Ein <b>Spielplatz</b>: Weltlage und -drehung eines Platzes, mit optionaler Reihe.
/// </summary>
public sealed record Spielplatz(double X, double Y, double Z, double W, double DrehX, double DrehY, double DrehZ, int Reihe = -1);
