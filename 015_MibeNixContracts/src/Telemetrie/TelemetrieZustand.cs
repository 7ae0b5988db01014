namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Ob und wie das Spiel läuft. Null heißt getrennt; die Namen aus älteren Fassungen stehen als
/// zweiter Name auf dem Zustand, den sie meinen.
/// </summary>
public enum TelemetrieZustand
{
    Aus,
    KeinWagen,
    Fahrt,
    Pause,

    Verbindungsfrei = Aus,
    NichtVerbunden = Aus,
    NichtInstalliert = Aus,
    Offline = Aus,
    Getrennt = Aus,
    Aussen = Aus,
    KeinSpiel = Aus,
    Warten = Aus,
    Angemeldet = Aus,

    Menue = KeinWagen,

    Verbunden = Fahrt,
    SimLaeuft = Fahrt,
    AufTour = Fahrt,
    Aktiv = Fahrt,
    Lebt = Fahrt,
    FaehrtImSpiel = Fahrt,
    Unverändert = Fahrt,

    Pausiert = Pause,
}
