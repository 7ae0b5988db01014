using MibeNix.Contracts.Diagnose;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Services;

namespace MibeNix.Auftraege;

/// <summary>Was die Karten der App teilen: der Kartendienst und woher Orte, Niederlassungen und Fahrer kommen.</summary>
public static class Spielkarte
{
    public static Kartendienst? Dienst { get; set; }

    /// <summary>Woher die Karte die zuletzt genutzten Orte holt.</summary>
    public static Func<Task<LetzterOrt[]>>? LetzteOrte { get; set; }

    /// <summary>Woher die Karte die Niederlassungen holt.</summary>
    public static Func<Task<Kartenniederlassung[]>>? Niederlassungen { get; set; }

    public static Fahrtdienst? Fahrten { get; set; }

    /// <summary>Die eigene Lage im Spiel.</summary>
    public static Lageleser? Eigene { get; set; }

    public static Action<Fehlermeldung>? Melder { get; set; }
}
