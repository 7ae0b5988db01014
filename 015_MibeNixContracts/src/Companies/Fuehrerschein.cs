using MibeNix.Contracts.Finanzen;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Führerschein für eines der beiden Spiele.
/// </summary>
/// <param name="Spiel">ETS2 oder ATS.</param>
/// <param name="GueltigBis">UTC-Enddatum.</param>
/// <param name="Gratis">Läuft noch die Gratiszeit. Sonst zahlt der Fahrer.</param>
public sealed record Fuehrerschein(string Spiel, DateTime GueltigBis, bool Gratis)
{
    /// <summary>Ist er aus ATS, dann <c>true</c>, sonst ist es ETS2.</summary>
    public bool Ats => Spiel == "ATS";

    /// <summary>Der Name, wie er im Spiel heißt, für Text, der dem Fahrer angezeigt wird.</summary>
    public string Name => Ats ? "American Truck Simulator" : "Euro Truck Simulator 2";

    /// <summary>Abgelaufen, dann gibt es keine Aufträge.</summary>
    public bool Abgelaufen => DateTime.UtcNow >= GueltigBis;

    /// <summary>Verlängern geht erst kurz vor dem Ablauf.</summary>
    public bool Verlaengerbar => Fuehrerscheinregeln.Verlaengerbar(GueltigBis, DateTime.UtcNow);

    /// <summary>Wie lange gilt er, als ein Text für Profil und App.</summary>
    public string Gueltigtext => Abgelaufen
        ? Anzeigetext.Text("Abgelaufen seit {0:dd.MM.yyyy}, keine Aufträge", GueltigBis.ToLocalTime())
        : Gratis
        ? Anzeigetext.Text("Gültig bis {0:dd.MM.yyyy}, bis dahin gratis", GueltigBis.ToLocalTime())
        : Anzeigetext.Text("Gültig bis {0:dd.MM.yyyy}", GueltigBis.ToLocalTime());

    /// <summary>Die Beschriftung des Verlängerungsknopfs.</summary>
    public string Knopftext => Anzeigetext.Text("Verlängern, {0}", Fuehrerscheinregeln.Privatpreistext(Ats));

    /// <summary>Die Zeile im Profil über dem Knopf.</summary>
    public string Kurztext => Anzeigetext.Text("Führerschein {0}: {1}", Spiel, Gueltigtext);

    /// <summary>Knopf in der Spedition, Preis in der Spielwährung.</summary>
    public string Speditionsknopf => Anzeigetext.Text("{0} aus der Kasse zahlen", Fuehrerscheinregeln.Preistext(Ats));

    /// <summary>Nachfrage, ob die Firma für den Fahrer zahlen soll.</summary>
    public string Speditionsfrage => Anzeigetext.Text(
        "{0} aus der Speditionskasse zahlen und den Führerschein bis {1:dd.MM.yyyy} verlängern? Der Betrag zählt in der Steuererklärung als Ausgabe.",
        Fuehrerscheinregeln.Preistext(Ats), Fuehrerscheinregeln.Neu(GueltigBis, DateTime.UtcNow).ToLocalTime());

    /// <summary>Was beim Fahrer abgebucht wird.</summary>
    public string Fragetext => Anzeigetext.Text(
        "{0} vom Privatkonto abbuchen und bis {1:dd.MM.yyyy} verlängern?",
        Fuehrerscheinregeln.Privatpreistext(Ats), Fuehrerscheinregeln.Neu(GueltigBis, DateTime.UtcNow).ToLocalTime());
}

/// <summary>Die Scheine, die einer gerade hat. Zwei Stück, wenn er auf beiden Spielen fährt.</summary>
public sealed record Fuehrerscheinstand(IReadOnlyList<Fuehrerschein> Scheine);

/// <summary>Verlängerung bei der Spedition aus der Kasse statt beim Fahrer.</summary>
public sealed record Fuehrerscheinwunsch(string Spiel);

/// <summary>Die Preise, Fristen und Texte rund um den Führerschein.</summary>
public static class Fuehrerscheinregeln
{
    /// <summary>Bis zu diesem Tag ist der Führerschein gratis, danach zahlen die Fahrer.</summary>
    public static readonly DateTime GratisBis = new(2027, 3, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>Jedes Mal drei Monate mehr.</summary>
    public const int Monate = 3;

    /// <summary>Vor dem Ablauf geht die Verlängerung erst los, damit nicht Monate im voraus gezahlt werden.</summary>
    public const int VorlaufTage = 31;

    /// <summary>Preis in ETS2, in Hundertsteln.</summary>
    public const long PreisCents = 800000L;

    /// <summary>Das Kürzel des Spiels für die Texte.</summary>
    public static string Kuerzel(bool ats) => ats ? "ATS" : "ETS2";

    /// <summary>Die Meldung beim Start, wenn der Schein abgelaufen ist.</summary>
    public static string Sperrtext(bool ats) =>
        "Dein Führerschein für " + Kuerzel(ats) + " ist abgelaufen. Ohne gültigen Führerschein startet keine Tour. Du verlängerst ihn im Profil oder in der Handy-App.";

    /// <summary>Wenn er noch zu lange gilt.</summary>
    public static string Zukurztext => $"Verlängern geht erst, wenn der Führerschein in weniger als {VorlaufTage} Tagen abläuft.";

    /// <summary>Der Titel der Erinnerung ins Postfach, bevor der Schein abläuft.</summary>
    public static string Erinnerungstitel(bool ats, int tage) =>
        "Führerschein " + Kuerzel(ats) + " läuft in " + tage + " Tagen ab";

    /// <summary>Text zur Erinnerung.</summary>
    public static string Erinnerungstext(bool ats, DateTime gueltigBis) =>
        "Dein Führerschein für " + Kuerzel(ats) + " gilt bis " + gueltigBis.ToLocalTime().ToString("dd.MM.yyyy") + ". " +
        "Danach startet keine Tour mehr. Verlängern kostet " + Privatpreistext(ats) + " für " + Monate + " Monate, im Profil neben dem Fahrerausweis oder in der Handy-App.";

    /// <summary>Der Zweck der Ausgabe, wenn die Spedition den Führerschein aus der Kasse gezahlt hat.</summary>
    public static string Bezug(bool ats, DateTime bis) =>
        "Führerschein " + Kuerzel(ats) + ", gültig bis " + bis.ToString("dd.MM.yyyy");

    /// <summary>Die Nachricht ins Postfach vom Fahrer, wenn die Spedition gezahlt hat.</summary>
    public static string Speditionstitel(bool ats) => "Führerschein " + Kuerzel(ats) + " bezahlt";

    /// <summary>Der Text dazu.</summary>
    public static string Speditionstext(string spedition, bool ats, DateTime bis) =>
        spedition + " hat deinen Führerschein für " + Kuerzel(ats) + " verlängert. Er gilt jetzt bis " + bis.ToString("dd.MM.yyyy") + ".";

    /// <summary>Das erste Ablaufdatum nach der Anmeldung, frühestens das Ende der Gratiszeit.</summary>
    public static DateTime Erster(DateTime angemeldetUtc)
    {
        // The licence always runs at least three months from sign-up, but never ends before the
        // free period does. Signing up on 1 Jan 2027 gives 1 Mar 2027, the end of the free period,
        // while signing up on 15 Feb 2027 gives 15 May 2027. AddMonths clamps to the month's last
        // day, so a sign-up on 30 Nov 2026 yields 28 Feb 2027, which the free-period end then
        // replaces.
        var drei = angemeldetUtc.AddMonths(Monate);
        // On a tie the free-period end is returned, and it is the same instant either way. The
        // result keeps the Kind of the input, so a non-UTC argument compares against the UTC
        // constant by ticks alone.
        return drei > GratisBis ? drei : GratisBis;
    }

    /// <summary>Preis in Hundertsteln, abhängig vom Spiel.</summary>
    public static long Preis(bool ats) => ats ? 80000L : PreisCents;

    /// <summary>Preis so, wie er im Spiel aussieht.</summary>
    public static string Preistext(bool ats) => $"{Preis(ats) / 100m:N0} {(ats ? "$" : "€")}";

    /// <summary>Der Preis in Euro fürs Privatkonto, umgerechnet aus der Währung des Spiels.</summary>
    public static long Privatpreis(bool ats) => Waehrung.InEuro(Preis(ats), ats);

    /// <summary>Für Knopf und Profil, damit vorher klar ist, was abgebucht wird.</summary>
    public static string Privatpreistext(bool ats) => $"{Privatpreis(ats) / 100m:N0} €";

    /// <summary>Das neue Ablaufdatum, drei Monate ab dem alten oder, wenn er schon abgelaufen ist, ab jetzt.</summary>
    public static DateTime Neu(DateTime gueltigBis, DateTime jetzt) =>
        (gueltigBis > jetzt ? gueltigBis : jetzt).AddMonths(Monate);

    /// <summary>Der Knopf und die Nachfrage, aber nicht, wenn er noch länger als die Vorlaufzeit gilt.</summary>
    public static bool Verlaengerbar(DateTime gueltigBis, DateTime jetzt) => gueltigBis - jetzt <= TimeSpan.FromDays(VorlaufTage);
}
