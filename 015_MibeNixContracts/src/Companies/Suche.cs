namespace MibeNix.Contracts.Companies;

/// <summary>Was eine Trefferzeile meint, fuer das Zeichen davor und den Namen der Art.</summary>
public enum Trefferart { Benutzer, Spedition, Fahrt }

/// <summary>
/// Ein Treffer der Sammelliste. Titel und Untertitel sind schon fertige Zeilentexte, damit die Anzeige nur zeichnet, nicht zusammensetzt.
/// </summary>
public sealed class Suchtreffer
{
    /// <summary>
    /// Id is only unique together with Art, because users, carriers and trips are numbered
    /// separately.
    /// </summary>
    public int Id { get; init; }
    public Trefferart Art { get; init; }

    /// <summary>Zeile 1 des Treffers.</summary>
    public string Titel { get; init; } = "";

    /// <summary>Zeile 2 des Treffers, darunter in Grau.</summary>
    public string Untertitel { get; init; } = "";

    /// <summary>Der Name der Art zum grauen Zeichen: Benutzer, Spedition, Fahrt.</summary>
    public string Artname => Art switch
    {
        Trefferart.Spedition => "Spedition",
        Trefferart.Fahrt => "Fahrt",
        _ => "Benutzer",
    };
}

/// <summary>
/// Der ganze Treffersatz der Suche, je Art getrennt, mit Anzahl und Kopfzeile ("1 Treffer" oder "7 Treffer").
/// </summary>
public sealed class Gesamttreffer
{
    /// <summary>
    /// Defaults are empty arrays, so Anzahl and Alle never see null lists when a kind is not set.
    /// </summary>
    public IReadOnlyList<Suchtreffer> Benutzer { get; init; } = Array.Empty<Suchtreffer>();
    public IReadOnlyList<Suchtreffer> Speditionen { get; init; } = Array.Empty<Suchtreffer>();
    public IReadOnlyList<Suchtreffer> Fahrten { get; init; } = Array.Empty<Suchtreffer>();

    /// <summary>
    /// Each list is capped at JeArt, so the total stays at most 30.
    /// </summary>
    public int Anzahl => Benutzer.Count + Speditionen.Count + Fahrten.Count;
    public bool Leer => Anzahl == 0;
    /// <summary>
    /// Only exactly one hit takes the singular form; 0 gives "0 Treffer".
    /// </summary>
    public string Kopfzeile => Anzahl == 1 ? "1 Treffer" : $"{Anzahl} Treffer";

    /// <summary>Alle Treffer in der festgelegten Reihenfolge, Benutzer, Spedition, Fahrt.</summary>
    public IReadOnlyList<Suchtreffer> Alle => Benutzer.Concat(Speditionen).Concat(Fahrten).ToList();
}

/// <summary>Regeln der Gesamtsuche.</summary>
public static class Gesamtsuchregeln
{
    /// <summary>Mindestlaenge der Eingabe ohne Leerraum am Rand.</summary>
    public const int Mindestlaenge = 2;

    /// <summary>Obergrenze der Treffer je Art.</summary>
    public const int JeArt = 10;

    /// <summary>
    /// Null counts as empty; " a " trims to 1 character and is rejected, "ab" passes.
    /// </summary>
    public static bool Taugt(string suche) => (suche ?? "").Trim().Length >= Mindestlaenge;
}
