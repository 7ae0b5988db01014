namespace MibeNix.Contracts.Jobs;

/// <summary>
/// Eine Seite der Auftragssuche: die Zeilen, die Gesamtzahl und die Zahl der
/// offenen Aufträge, davon <see cref="OffeneImAnderenSpiel"/> in einem anderen Spiel.
/// </summary>
public sealed record Auftragsseite(JobRow[] Zeilen, int Gesamt, int Offene, int OffeneImAnderenSpiel = 0)
{
    /// <summary>Die Seite ohne Treffer.</summary>
    public static Auftragsseite Leer => new([], 0, 0);
}
