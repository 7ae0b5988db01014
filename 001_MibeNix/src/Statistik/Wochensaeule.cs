namespace MibeNix.Statistik;

/// <summary>Eine Säule der Wochenschau.</summary>
public sealed record Wochensaeule(string Kw, string Wert, double Anteil, bool IstJetzt, bool Zukunft);

/// <summary>Eine Stufe des Siegertreppchens.</summary>
public sealed record Treppchenstufe(int Platz, string Name, string Kuerzel, string Wert);

/// <summary>Eine Zeile der Meinkarte: Name und Wert.</summary>
public sealed record Meinzeile(string Name, string Wert);
/// <summary>
/// Platz and Von are shown as given, already formatted as text.
/// </summary>
public sealed record Meinkarte(string Titel, string Platz, string Von, IReadOnlyList<Meinzeile> Zeilen);

/// <summary>
/// An marks whether this sort button is active.
/// </summary>
public sealed record Sortierknopf(string Name, bool An);
