namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Wunsch, Geld auf einer Kontoseite zu buchen: Richtung und Betrag gibst du selbst an, dazu eine Begruendung.
/// </summary>
public sealed record Geldwunsch(Kontoseite Seite, int Id, decimal Betrag, string Grund);

/// <summary>
/// Ein Wunsch, eine Buchung zurueckzunehmen, mit Begruendung.
/// </summary>
public sealed record Buchungsruecknahme(Kontoseite Seite, int BuchungId, string Grund);

/// <summary>
/// Reine Regeln der Geldwuensche: wer sehen und korrigieren darf und was Betrag und Begruendung erfuellen muessen.
/// </summary>
public static class Geldregeln
{
    /// <summary>Grundmindestlaenge fuer Beschwerden, Korrekturen und Rückbuchungswünsche.</summary>
    public const int GrundMindestens = 3;

    /// <summary>Maximale Begruendungslaenge (300 Zeichen).</summary>
    public const int GrundHoechstens = 300;

    /// <summary>
    /// Declared here without any use in this file; its meaning cannot be read from these rules
    /// alone.
    /// </summary>
    public const int Hoechstzahl = 40;

    /// <summary>Hoechster Betrag je Buchung, 10 Millionen.</summary>
    public const decimal Hoechstbetrag = 10_000_000m;
    /// <summary>
    /// The audit trail is visible only to roles that may correct, so Leitung or higher; every other
    /// side is hidden only from Personal.
    /// </summary>
    public static bool DarfSehen(Systemrolle rolle, Kontoseite seite) => seite == Kontoseite.Pruefpfad ? DarfKorrigieren(rolle) : rolle != Systemrolle.Personal;

    /// <summary>Das Korrekturbrett sehen und die Buchungen gegenbuchen darf nur, wer mindestens Leitung ist.</summary>
    public static bool DarfKorrigieren(Systemrolle rolle) => rolle >= Systemrolle.Leitung;

    /// <summary>Betrag taugt: nicht 0 und dem Betrag nach nicht groesser als die Hoechstgrenze.</summary>
    public static bool BetragTaugt(decimal betrag) => betrag != 0m && Math.Abs(betrag) <= Hoechstbetrag;

    /// <summary>Die Begruendung ist vorhanden und hat, ohne Leerraum am Rand, drei bis 300 Zeichen.</summary>
    public static bool GrundTaugt(string grund)
    {
        // A null reason counts as empty, so it fails instead of throwing; "  ab  " trims to 2
        // characters and is rejected.
        int laenge = (grund ?? "").Trim().Length;
        // Both bounds are inclusive, so exactly 3 and exactly 300 characters pass.
        return laenge >= GrundMindestens && laenge <= GrundHoechstens;
    }

    /// <summary>Betrag auf volle Cents gerundet, kaufmaennisch.</summary>
    public static long InCents(decimal betrag) => (long)Math.Round(betrag * 100m, MidpointRounding.AwayFromZero);
}
