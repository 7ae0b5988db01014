using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Eine Zeile in der Geschenkliste: ein Geschenk-Schlüssel, wer ihn erzeugt hat, für wen er
/// gedacht ist und ob er schon eingelöst wurde.
/// </summary>
public sealed class Geschenkzeile
{
    private readonly Produktschluesselzeile _zeile;

    /// <summary>
    /// Holds the row itself, and every property reads it on access.
    /// </summary>
    public Geschenkzeile(Produktschluesselzeile zeile) => _zeile = zeile;

    public string Schluessel => _zeile.Schluessel;
    public string Paketname => _zeile.Paketname;
    /// <summary>
    /// Matches the fallback used in the verdict text, so list and verdict name the creator the same
    /// way.
    /// </summary>
    public string ErzeugtVon => _zeile.ErzeugtVon ?? "unbekannt";
    public string Erzeugtam => Schluesseltage.Tag(_zeile.ErstelltAm);
    public string Fuer => _zeile.Fuer ?? "";
    public string Anlassname => _zeile.Anlassname;
    public bool IstEingeloest => _zeile.IstEingeloest;
    public bool IstFrei => !_zeile.IstEingeloest;
    public string EingeloestVon => _zeile.Wer;
    /// <summary>
    /// Empty rather than null when not yet redeemed, so the bound cell stays blank.
    /// </summary>
    public string Eingeloestam => _zeile.EingeloestAm is { } d ? Schluesseltage.Tag(d) : "";
    /// <summary>
    /// Built from the properties above, so a missing recipient shows as "für " with nothing after
    /// it.
    /// </summary>
    public string Neuzeile => $"Neuer Schlüssel, {Paketname}, für {Fuer}";
}
