namespace MibeNix.Contracts.Companies;

/// <summary>
/// Gemeinsame Regeln für die Zähler –
/// bei jedem die eigenen Einträge und bei allen dieselben Grenzen.
/// </summary>
public static class Zaehlerregeln
{
    /// <summary>Der Zähler zeigt bis hierhin die Zahl und dahinter «99+».</summary>
    public const int Hoechstzahl = 99;

    /// <summary>Das Zählerbild als Text.</summary>
    public static string Text(int anzahl) => anzahl > 0
        ? (anzahl > Hoechstzahl ? $"{Hoechstzahl}+" : anzahl.ToString())
        : "";

    /// <summary>Gezählt wird, sobald es etwas zu zählen gibt – Null sieht so leer aus wie nichts.</summary>
    public static bool Zeigen(int anzahl) => anzahl > 0;

    /// <summary>Wer es nicht darf, sieht keine Zahl.</summary>
    public static int NurMitRecht(int anzahl, bool darf) => darf ? Math.Max(0, anzahl) : 0;

    /// <summary>Den Nachrichtenstand von dem lassen, was einer nicht lesen darf.</summary>
    public static Nachrichtenstand Gefiltert(Nachrichtenstand stand, bool darfAuftraege, bool darfBewerbungen) =>
        new(NurMitRecht(stand.Auftraege, darfAuftraege), NurMitRecht(stand.Bewerbungen, darfBewerbungen));
}
