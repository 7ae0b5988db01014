using MibeNix.Contracts;
using MibeNix.Niederlassungen;

namespace MibeNix.Spedition;

/// <summary>
/// Die Standortseite einer angemeldeten Firma
/// </summary>
public interface IStandortseite : ISeitenabschied
{
    /// <summary>Lädt die Seite</summary>
    Task InitializeAsync();

    /// <summary>Liegt gerade ein Blatt auf?</summary>
    bool BlattOffen { get; }

    /// <summary>
    /// Die Ansicht für eine Betriebsniederlassung; ohne eigene Umsetzung die Seite selbst
    /// </summary>
    IStandortseite Fuer(INiederlassungsdienst dienst, INiederlassungsrechte rechte) => this;

    /// <summary>
    /// Die Ansicht für einen Firmenverbund; ohne eigene Umsetzung die Seite selbst
    /// </summary>
    IStandortseite Fuer(Firmenverbund verbund) => this;
}
