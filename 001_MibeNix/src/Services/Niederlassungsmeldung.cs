using MibeNix.Niederlassungen;

namespace MibeNix.Services;

/// <summary>Reicht die Meldungen der Niederlassungen an den gemeinsamen
/// Meldungsdienst weiter.</summary>
public sealed class Niederlassungsmeldung : INiederlassungsmeldung
{
    private readonly Meldungsdienst _meldungen;

    public Niederlassungsmeldung(Meldungsdienst meldungen) => _meldungen = meldungen;

    /// <summary>
    /// Both methods only forward the text; how it is shown is up to the shared message service.
    /// </summary>
    public void Erfolg(string text) => _meldungen.Erfolg(text);
    public void Fehler(string text) => _meldungen.Fehler(text);
}
