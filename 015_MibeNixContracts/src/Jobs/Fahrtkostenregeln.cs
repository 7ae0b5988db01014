using System.Globalization;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Contracts.Jobs;

/// <summary>
/// Bußgeld- und Mautregel als reine Berechnung. Keine Datei, kein Status, damit die Regeln
/// ohne Spiel geprüft werden können.
/// </summary>
public static class Fahrtkostenregeln
{
    /// <summary>Höchste Literzahl je Tankstopp.</summary>
    public const float HoechsteLiterJeTankstopp = 3000f;

    /// <summary>Anzahl der wählbaren Bußgeldregeln.</summary>
    public const int Regelzahl = 3;

    /// <summary>Clampt einen Regelwert in den gültigen Bereich.</summary>
    public static int PruefeBussgeldregel(int regel) => Math.Clamp(regel, 0, Regelzahl - 1);

    /// <summary>Unfall und Geschwindigkeit (crash, speeding, speeding_camera).</summary>
    public static readonly string[] UnfallUndTempo = { "crash", "speeding", "speeding_camera" };

    /// <summary>Ob das Vergehen Unfall oder Geschwindigkeit ist.</summary>
    public static bool IstUnfallOderTempo(string vergehen) =>
        UnfallUndTempo.Contains(vergehen, StringComparer.OrdinalIgnoreCase);

    /// <summary>Ob der Fahrer das Bußgeld für dieses Vergehen zahlt.</summary>
    public static bool FahrerZahltBussgeld(Bussgeldregel regel, string vergehen) => regel switch
    {
        Bussgeldregel.Fahrer => true,
        Bussgeldregel.FahrerNurUnfallUndTempo => IstUnfallOderTempo(vergehen),
        _ => false,
    };

    /// <summary>Ob der Fahrer einen Lichtverstoß zahlt; ohne Regel immer.</summary>
    public static bool FahrerZahltLichtstrafe(Bussgeldregel? regel) =>
        !regel.HasValue || FahrerZahltBussgeld(regel.Value, "no_lights");

    /// <summary>Wer am Ende zahlt: der Fahrer bei Fahrer-Regeln, sonst die Spedition.</summary>
    public static bool FahrerZahlt(Spielereignisart art, bool mautZahltFahrer, Bussgeldregel regel, string vergehen)
    {
        // Only the event kind decides which flag counts: fines follow the fine rule, road charges
        // follow mautZahltFahrer, and the other parameter is ignored.
        switch (art)
        {
            // The offence string matters only for fines; it is passed unchanged to
            // FahrerZahltBussgeld, where only the crash-and-speed rule looks at it.
            case Spielereignisart.Bussgeld:
                // With the crash-and-speed rule, "Speeding" also counts as speeding, because the
                // list is compared without regard to case.
                return FahrerZahltBussgeld(regel, vergehen);
            // Toll roads, ferries and tunnel tolls share one switch, so the driver pays all three
            // or none of them.
            case Spielereignisart.Mautstrecke:
            case Spielereignisart.Faehre:
            // Any new kind of road charge has to be listed here, or it falls through to the
            // company.
            case Spielereignisart.UntertunnelMaut:
                return mautZahltFahrer;
            // Every other event kind, including ones added to the enum later, is charged to the
            // company.
            default:
                // False means the haulage company pays, so unknown events never produce a wage
                // deduction.
                return false;
        }
    }

    /// <summary>Alltagssprachlicher Regeltext statt Code.</summary>
    public static string Regeltext(Bussgeldregel regel) => regel switch
    {
        Bussgeldregel.Fahrer => Anzeigetext.Text("Der Fahrer zahlt jedes Bußgeld"),
        Bussgeldregel.FahrerNurUnfallUndTempo => Anzeigetext.Text("Der Fahrer zahlt nur Unfall und zu schnell"),
        _ => Anzeigetext.Text("Die Spedition zahlt jedes Bußgeld"),
    };

    /// <summary>Die Regeltexte in der Reihenfolge der Auswahl.</summary>
    public static IReadOnlyList<string> BussgeldRegeln =>
        [Regeltext(Bussgeldregel.VonDerSpedition), Regeltext(Bussgeldregel.Fahrer), Regeltext(Bussgeldregel.FahrerNurUnfallUndTempo)];

    /// <summary>Höchstbetrag je Bußgeld in Spielgeld.</summary>
    public const decimal HoechsterBetrag = 1_000_000;

    /// <summary>Begrenzt einen Betrag auf den Bereich von 0 bis zum Höchstbetrag.</summary>
    public static decimal Begrenzt(decimal betrag) => Math.Clamp(betrag, 0m, HoechsterBetrag);

    /// <summary>Umrechnungskurs für die amerikanische Karte.</summary>
    private const decimal EuroJeSpielDollar = 1.08m;

    /// <summary>Rechnet Cent der amerikanischen Karte in Euro-Cent um; sonst bleibt der Betrag unverändert.</summary>
    public static long InEuroCents(long cents, bool ats) =>
        ats ? (long)Math.Round(cents / EuroJeSpielDollar, MidpointRounding.AwayFromZero) : cents;

    /// <summary>Betrag aus Cent mit deutschem Tausender- und Dezimalzeichen und Währungszeichen.</summary>
    public static string Betrag(long cents, bool ats = false) =>
        (cents / 100m).ToString("#,##0.00", CultureInfo.InvariantCulture).Replace(",", " ").Replace(".", ",").Replace(" ", ".")
        + (ats ? " $" : " €");

    /// <summary>Mitteilung für die Lohnabrechnung; auf der amerikanischen Karte mit dem Euro-Abzug.</summary>
    public static string Lohnabzugtext(string beschreibung, long cents, bool ats) => ats
        ? $"{beschreibung}: {Betrag(cents, true)}. Deine Spedition zieht dafür {Betrag(InEuroCents(cents, true), false)} vom nächsten Lohn ab."
        : beschreibung + ": " + Betrag(cents, false) + ". Deine Spedition zieht das vom nächsten Lohn ab.";

    /// <summary>Anteil des Erlöses, der bei einem Abbruch als Strafe fällig wird.</summary>
    public const decimal Abbruchanteil = 0.30m;

    /// <summary>Abbruchstrafe aus dem vereinbarten Erlös, begrenzt und auf Cent gerundet.</summary>
    public static decimal Abbruchstrafe(decimal erloes) => decimal.Round(Begrenzt(erloes) * Abbruchanteil, 2);
}
