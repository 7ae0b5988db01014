using MibeNix.Contracts.Jobs;

namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Die Zeichenketten, die zwei Oberflächen sonst selbst aus dem Auszug bilden.
/// Sie stehen an einer Stelle, damit sie sich nicht wieder auseinanderleben.
/// </summary>
public static class Kontoauszugzeilen
{
    /// <summary>Die Übersicht des Kontoauszugs über dem Verlauf.</summary>
    public static IReadOnlyList<string> Ueberblick(Kontoauszug auszug)
    {
        // A missing total for a game shows as zero instead of dropping the line, so both balances
        // always appear.
        var zeilen = new List<string>
        {
            "Kontostand ETS2: " + Fahrtkostenregeln.Betrag(auszug.SummeFuer(Waehrung.Ets2)?.StandCents ?? 0L, ats: false),
            "Kontostand ATS: " + Fahrtkostenregeln.Betrag(auszug.SummeFuer(Waehrung.Ats)?.StandCents ?? 0L, ats: true)
        };

        var abzug = auszug.Abzug;
        // Zero or negative open amounts count as nothing owed, and the group details are skipped
        // entirely.
        if (abzug is null || abzug.OffenCents <= 0)
        {
            zeilen.Add("Kein offener Lohnabzug");
            return zeilen;
        }

        zeilen.Add("Abzug vom nächsten Lohn: " + abzug.Offentext);
        zeilen.AddRange(abzug.Gruppen.Select(gruppe => $"{gruppe.Grund}, {gruppe.Anzahltext}, {gruppe.Summentext}"));
        return zeilen;
    }

    /// <summary>Eine Zeile des Verlaufs. Der Zeitpunkt wird in die Ortszeit des
    /// Rechners umgerechnet.</summary>
    public static string Buchungszeile(Buchung buchung)
    {
        // This is an exact, trimmed-free comparison, unlike Normalisiere; a Game value of " ATS"
        // is shown in euro here.
        var ats = string.Equals(buchung.Game, Waehrung.Ats, StringComparison.OrdinalIgnoreCase);
        var zeit = buchung.CreatedAt.ToLocalTime().ToString("dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        var zeile = $"{zeit} · {Fahrtkostenregeln.Betrag(buchung.AmountCents, ats)} · {buchung.Zweck}";
        // The counterparty is appended only when it is non-empty; Gegenseite must not be null,
        // since Length is read directly.
        return buchung.Gegenseite.Length > 0 ? $"{zeile} · {buchung.Gegenseite}" : zeile;
    }
}
