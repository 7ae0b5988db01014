/*
 * Wraps a goal board for the goal window. The record shows the board's fields under display names
 * and works out the ranking once, when it is created. It formats the heading and the kilometre
 * text through Uebersetzung.Text. Zielstufe describes one labelled step of a progress bar.
 */
namespace MibeNix.ViewModels;

/// <summary>Was das Ziel-Fenster braucht: die Zieltafel der Spedition, samt Rangliste.</summary>
public sealed record Zielkarte(
    MibeNix.Contracts.Ziele.Zieltafel Tafel,
    string Platztext,
    bool DarfVerwalten,
    int Ich = 0)
{
    /// <summary>
    /// Worked out once at construction with Ich; a copy made with a with-expression keeps this list
    /// even if Ich changes.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<Contracts.Ziele.Zielrang> Rangliste { get; }
        = Tafel.Rangliste(Ich);

    public string Ueberschrift => Uebersetzung.Text("Speditionsziel {0}", Tafel.Spiel);

    /// <summary>
    /// A running goal shows its remaining-time hint, and a finished one shows its summary text.
    /// </summary>
    public string Unterzeile => Tafel.Ziel.Laeuft
        ? Tafel.Ziel.Resttexthinweis
        : Tafel.Ziel.Nachlesetext;

    public string Kilometerzahl => Uebersetzung.Text("{0:N0} km", Tafel.Kilometer);

    public Contracts.Ziele.Speditionsziel Ziel => Tafel.Ziel;
    public string Spiel => Tafel.Spiel;
    public string Spielname => Tafel.Spielname;
    public string EigenerBeitrag => Tafel.EigenerBeitragstext;
    public string Bonusvorschau => Tafel.Vorschau;
    public System.Collections.Generic.IReadOnlyList<Contracts.Ziele.Zielbeitrag> Beitraege => Tafel.Beitraege;
    public string Kilometertext => Tafel.Kilometertext;

    /// <summary>
    /// Managing needs both the permission and a goal that is still running.
    /// </summary>
    public bool KannVerwalten => DarfVerwalten && Ziel.Laeuft;

    /// <summary>
    /// Settable, unlike the record's other members, and it starts empty.
    /// </summary>
    public string Erhoehung { get; set; } = "";
}

/// <summary>Eine Stufe im Fortschrittsbalken.</summary>
public sealed record Zielstufe(int Nummer, string Name, bool Aktiv, bool Fertig)
{
    public string Text
        => Uebersetzung.Text("{0}. {1}", Nummer, Name);
}
