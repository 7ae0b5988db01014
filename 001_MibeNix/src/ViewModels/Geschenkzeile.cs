using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Eine Zeile in der Geschenkliste: ein Geschenk-Schlüssel, wer ihn erzeugt hat, für wen er
/// gedacht ist und ob er schon eingelöst wurde.
/// </summary>
public sealed class Geschenkzeile
{
    private readonly Produktschluesselzeile bkp;

    /// <summary>
    /// Holds the row itself, and every property reads it on access.
    /// </summary>
    public Geschenkzeile(Produktschluesselzeile zeile) => bkp = zeile;

    public string Schluessel => bkp.Schluessel;
    public string Paketname => bkp.Paketname;
    /// <summary>
    /// Matches the fallback used in the verdict text, so list and verdict name the creator the same
    /// way.
    /// </summary>
    public string ErzeugtVon => bkp.ErzeugtVon ?? "unbekannt";
    public string Erzeugtam => Schluesseltage.Tag(bkp.ErstelltAm);
    public string Fuer => bkp.Fuer ?? "";
    public string Anlassname => bkp.Anlassname;
    public bool IstEingeloest => bkp.IstEingeloest;
    public bool IstFrei => !bkp.IstEingeloest;
    public string EingeloestVon => bkp.Wer;
    /// <summary>
    /// Empty rather than null when not yet redeemed, so the bound cell stays blank.
    /// </summary>
    public string Eingeloestam => bkp.EingeloestAm is { } d ? Schluesseltage.Tag(d) : "";
    /// <summary>
    /// Built from the properties above, so a missing recipient shows as "für " with nothing after
    /// it.
    /// </summary>
    public string Neuzeile => $"Neuer Schlüssel, {Paketname}, für {Fuer}";
}
