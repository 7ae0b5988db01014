using MibeNix.Services;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Die Fahrzeugeinblendung am Mac: Hinweise gehen an den Meldungsdienst,
/// Fahrzeugmeldungen werden hier nicht eingeblendet.
/// </summary>
public sealed class MacFahrzeugeinblendung : IFahrzeugeinblendung
{
    private readonly Meldungsdienst _meldungen;

    public MacFahrzeugeinblendung(Meldungsdienst meldungen) => _meldungen = meldungen;

    /// <summary>
    /// Title and text are joined as "title: text" into one info message.
    /// </summary>
    public void Hinweis(string titel, string text) => _meldungen.Info($"{titel}: {text}");

    /// <summary>
    /// Vehicle messages and their removal are deliberately no-ops on the Mac.
    /// </summary>
    public void Fahrzeugmeldung(string titel, string text)
    {
    }

    public void FahrzeugmeldungWeg()
    {
    }
}
