/*
 * Holds one Discord role request of a beta tester and derives display values from it: stored times
 * are read as UTC and shown in local time, and a missing completion time marks the request as
 * open.
 */
namespace MibeNix.Contracts.Companies;

/// <summary>Eine Zeile im Rollennachweis eines Betatesters.</summary>
public sealed class Betarollenzeile
{
    public int Id { get; init; }

    /// <summary>Eine Vergabe, keine Entfernung.</summary>
    public bool SollRolle { get; init; }
    public DateTime ErstelltAm { get; init; }
    public DateTime? ErledigtAm { get; init; }

    public DateTime ErstelltOrt => DateTime.SpecifyKind(ErstelltAm, DateTimeKind.Utc).ToLocalTime();
    public DateTime? ErledigtOrt => ErledigtAm is { } t
        ? DateTime.SpecifyKind(t, DateTimeKind.Utc).ToLocalTime()
        : null;

    public bool IstOffen => ErledigtAm is null;

    public string Text => SollRolle ? "Discord-Rolle vergeben" : "Discord-Rolle entfernen";
    public string Zustandstext => IstOffen ? "Offen" : "Erledigt";
}
