namespace MibeNix.Contracts.Companies;

/// <summary>Was im Ordner liegt – Aufträge und Bewerbungen – für ein Meldefenster.</summary>
public sealed record Nachrichtenstand(int Auftraege = 0, int Bewerbungen = 0)
{
    /// <summary>Der leere Ordner.</summary>
    public static readonly Nachrichtenstand Leer = new(0, 0);

    /// <summary>Ob der Ordner einen Eintrag braucht.</summary>
    public bool HatEtwas => Auftraege > 0 || Bewerbungen > 0;
}
