using MibeNix.Contracts.Jobs;
using MibeNix.ViewModels;

namespace MibeNix.Services;

/// <summary>
/// Contracts for showing job events, a live-map window, alert sounds and a repeating timer.
/// </summary>
public interface IAuftragsbuehne
{
    void ZeigeAnnahme(MibeNix.Contracts.Telemetrie.TelemetrieStand stand, string fahrer, Action annehmen);
    /// <summary>
    /// The callback receives the Ablieferbestaetigung. bemerkungPflicht tells the view whether a
    /// remark is required.
    /// </summary>
    void ZeigeAbgabe(JobRow zeile, bool bemerkungPflicht, Action<Ablieferbestaetigung> bestaetigen);
    void SchliesseAbfrage();
    void Gestartet();
    void Fortgesetzt(string fracht, string strecke);
    void Abgeliefert();
    void Abgebrochen();
    void Pausiert();
    void Fehler(string grund);
    void Sperrmeldung(string titel, string grund);
    void SperrmeldungWeg();
    void Sag(string text);
    void Bewerbung(string bewerber, string nachricht);
}

public interface ILivekartenfenster
{
    bool Offen { get; }
    void Zeige(LivekartenfensterViewModel modell, Action geschlossen);
    void NachVorn();
    void Schliesse();
}

public interface ISignalton
{
    void Meldung();
    void Ticketmeldung();
}

public interface ITakt
{
    /// <summary>
    /// Takes the interval and the step to run. Stoppe takes no arguments.
    /// </summary>
    void Starte(TimeSpan abstand, Action schritt);
    void Stoppe();
}
