using System;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Wie eine Anfrage auf Farbe und Zeilen herunterbricht, geteilt vom Turm und von der Abfrage,
/// damit beide denselben Stand zeigen.
/// </summary>
public static class Antragsanzeige
{
    /// <summary>Wann die Anfrage aufgesetzt wurde: heute oder gestern mit Uhrzeit, sonst mit Datum.</summary>
    public static string Zeitpunkt(DateTime ort, DateTime jetzt)
    {
        // Only the calendar dates are compared, so 23:59 on the previous day shows as "gestern".
        // Both values must be in the same time zone.
        if (ort.Date == jetzt.Date) return $"heute {ort:HH:mm}";
        if (ort.Date == jetzt.Date.AddDays(-1)) return $"gestern {ort:HH:mm}";
        return $"{ort:dd.MM.yyyy HH:mm}";
    }

    public static string Schildtext(Namensantrag antrag) => antrag.IstOffen ? antrag.Artname : antrag.Zustandsname;

    public static string Schildart(Namensantrag antrag) => antrag.Zustand switch
    {
        Antragszustand.Angenommen => "angenommen",
        Antragszustand.Abgelehnt => "abgelehnt",
        _ => "offen",
    };

    public static string Zeile(Namensantrag antrag, DateTime jetztUtc)
    {
        // An open request shows how long it has waited, measured in UTC. A decided one shows the
        // decision instead.
        if (antrag.IstOffen)
            return $"{antrag.Untertitel} · eingereicht {antrag.EingereichtOrt:dd.MM. HH:mm}, wartet {Lageregeln.Alter(antrag.Eingereicht, jetztUtc)}";
        string von = string.IsNullOrEmpty(antrag.EntschiedenVon) ? "" : " von " + antrag.EntschiedenVon;
        // Entschieden is stored as UTC without a kind, so the kind is set before the conversion to
        // local time.
        string am = antrag.Entschieden is { } d
            ? $" am {DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}" : "";
        string grund = string.IsNullOrEmpty(antrag.Grund) ? "" : ", Grund: " + antrag.Grund;
        return $"{antrag.Untertitel} · {antrag.Zustandsname}{von}{am}{grund}";
    }
}
