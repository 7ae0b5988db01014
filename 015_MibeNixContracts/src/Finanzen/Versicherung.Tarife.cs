/*
 * Defines the insurance tariffs and the rules for pricing and paying out insurance, with all
 * amounts held in cents. A premium is the tariff rate × number of units × a claims factor from
 * Schadenfaktor, and a payout is the damage minus the deductible, times the refund share, capped
 * by the cover. For ATS accounts every tariff amount is divided by 10 through Teiler. The text
 * helpers build display strings from the same figures, so shown totals match the booked totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Lkw is an alias for LkwKasko, so both names compare equal.
/// </summary>
public enum Versicherungsart { Gueter, Werkstatt, LkwKasko, AufliegerKasko, BusAlle, BusHaltestelle, Lkw = LkwKasko }
/// <summary>
/// Keine is an alias for Ohne; no tariff uses either, so Tarif returns null for them.
/// </summary>
public enum Versicherungsstufe { Basis, Komfort, Premium, Ohne, Keine = Ohne }

public sealed record Versicherungswunsch(bool Ats, Versicherungsart Art, Versicherungsstufe Stufe);
public sealed record Schadenmeldung(bool Ats, Versicherungsart Art, string Bezug);

public static class Versicherungsregeln
{
    public const string ArtBeitrag = "Versicherungsbeitrag";
    public const string ArtErstattung = "Versicherung";
    public const int SchadenfensterTage = 180;
    public const int WartetageMindestens = 1;
    public const int WartetageHoechstens = 3;
    public const int SchadenlisteHoechstens = 50;

    /// <summary>
    /// Not every Art/Stufe pair appears here (no Komfort for Gueter or Werkstatt, nothing for the
    /// bus types), so lookups must handle a missing tariff. A zero deductible or cover means "none"
    /// or "unlimited" in Punkte and ErstattungCents.
    /// </summary>
    public static readonly IReadOnlyList<Versicherungstarif> Tarife =
    [
        new Versicherungstarif(Versicherungsart.Gueter, Versicherungsstufe.Basis, "Güterversicherung Basis", 0.70m, 500_00, 50_000_00, 7_500_00, false),
        new Versicherungstarif(Versicherungsart.Gueter, Versicherungsstufe.Premium, "Güterversicherung Premium", 1.00m, 0, 150_000_00, 15_000_00, false),
        new Versicherungstarif(Versicherungsart.Werkstatt, Versicherungsstufe.Basis, "Wartungsvertrag Basis", 0.20m, 0, 0, 3_500_00, true),
        new Versicherungstarif(Versicherungsart.Werkstatt, Versicherungsstufe.Premium, "Wartungs- und Reparaturvertrag", 0.35m, 0, 0, 37_500_00, false),
        new Versicherungstarif(Versicherungsart.LkwKasko, Versicherungsstufe.Basis, "Teilkasko Basis", 0.60m, 2_500_00, 50_000_00, 2_900_00, false),
        new Versicherungstarif(Versicherungsart.LkwKasko, Versicherungsstufe.Komfort, "Vollkasko Komfort", 1.00m, 1_000_00, 150_000_00, 5_200_00, false),
        new Versicherungstarif(Versicherungsart.LkwKasko, Versicherungsstufe.Premium, "Vollkasko Premium", 1.00m, 0, 0, 5_800_00, false),
        new Versicherungstarif(Versicherungsart.AufliegerKasko, Versicherungsstufe.Basis, "Auflieger-Teilkasko Basis", 0.60m, 1_000_00, 25_000_00, 2_000_00, false),
        new Versicherungstarif(Versicherungsart.AufliegerKasko, Versicherungsstufe.Komfort, "Auflieger-Vollkasko Komfort", 1.00m, 500_00, 75_000_00, 3_900_00, false),
        new Versicherungstarif(Versicherungsart.AufliegerKasko, Versicherungsstufe.Premium, "Auflieger-Vollkasko Premium", 1.00m, 0, 0, 4_500_00, false),
    ];

    /// <summary>
    /// Returns the first match or null; pairs with no row, such as Gueter with Komfort, yield null.
    /// </summary>
    public static Versicherungstarif? Tarif(Versicherungsart art, Versicherungsstufe stufe) =>
        Tarife.FirstOrDefault(tarif => tarif.Art == art && tarif.Stufe == stufe);

    public static bool IstAts(string spiel) => Waehrung.Normalisiere(spiel) == "ATS";
    /// <summary>
    /// All tariff cents are written for the non-ATS currency; ATS amounts are a tenth of them.
    /// </summary>
    private static long Teiler(bool ats) => ats ? 10 : 1;

    public static bool JeAuflieger(Versicherungsart art) => art == Versicherungsart.AufliegerKasko;

    public static string Titel(Versicherungsart art) => art switch
    {
        Versicherungsart.Gueter => "Ladung (Güterversicherung)",
        Versicherungsart.Werkstatt => "Werkstatt (Wartungsvertrag)",
        Versicherungsart.LkwKasko => "Lkw (Kasko)",
        _ => "Auflieger (Kasko)",
    };

    public static string Erklaerung(Versicherungsart art) => art switch
    {
        Versicherungsart.Gueter => "Erstattet, was bei Frachtschaden von der Tour abgezogen wird. Beitrag je Lkw.",
        Versicherungsart.Werkstatt => "Erstattet einen Teil jeder Werkstattrechnung. Beitrag je Lkw.",
        Versicherungsart.LkwKasko => "Erstattet Abschleppen und Pannendienst. Beitrag je Lkw.",
        _ => "Erstattet, was bei Schaden am Firmenauflieger von der Tour abgezogen wird. Beitrag je Auflieger.",
    };

    /// <summary>Beitragsfaktor aus den eigenen Schäden der letzten Monate, je Lkw oder Auflieger.</summary>
    public static decimal Schadenfaktor(int antraege, int einheiten)
    {
        // Negative claim counts count as 0 and a unit count below 1 counts as 1, so there is no
        // division by zero.
        var quote = (decimal)Math.Max(0, antraege) / Math.Max(1, einheiten);
        // Claims per unit map to a factor: 0 gives 0.8 (discount), up to 3 gives 1, up to 6 gives
        // 1.25, and above that 1.5. For example, 7 claims on 2 trucks is 3.5, which gives 1.25.
        return quote switch { 0m => 0.8m, <= 3m => 1m, <= 6m => 1.25m, _ => 1.5m };
    }

    /// <summary>
    /// For example, 0.8 shows "20 % Rabatt" and 1.25 shows "25 % Zuschlag".
    /// </summary>
    public static string Faktortext(decimal faktor) => faktor switch
    {
        < 1m => $"{(1m - faktor) * 100m:0} % Rabatt, weil in den letzten {SchadenfensterTage} Tagen kein Schaden gemeldet wurde",
        > 1m => $"{(faktor - 1m) * 100m:0} % Zuschlag wegen vieler Schäden in den letzten {SchadenfensterTage} Tagen",
        _ => "Normaler Beitrag",
    };

    /// <summary>
    /// Example: a 2_900_00 rate for 3 units with factor 0.8 in ATS gives 290000 × 3 × 0.8 / 10 =
    /// 69600 cents. Negative unit counts give 0.
    /// </summary>
    public static long BeitragCents(Versicherungstarif tarif, int einheiten, decimal faktor, bool ats) =>
        (long)Math.Round(tarif.BeitragCents * Math.Max(0, einheiten) * faktor / Teiler(ats), MidpointRounding.AwayFromZero);

    public static string Beitragsrechnung(Versicherungstarif tarif, int einheiten, decimal faktor, bool ats)
    {
        // This is long integer division, while the total below comes from the rounded
        // BeitragCents. The text therefore shows the same total that is charged.
        var beitrag = tarif.BeitragCents / Teiler(ats);
        var basis = JeAuflieger(tarif.Art) ? "Auflieger" : "Lkw";
        var text = $"{Steuerregeln.Betragstext(beitrag, ats)} × {einheiten} {basis}";
        if (faktor != 1m)
            text += faktor < 1m ? $" - {(1m - faktor) * 100m:0} %" : $" + {(faktor - 1m) * 100m:0} %";
        return text + " = " + Steuerregeln.Betragstext(BeitragCents(tarif, einheiten, faktor, ats), ats) + " im Monat";
    }

    public static IReadOnlyList<string> Punkte(Versicherungstarif tarif, bool ats)
    {
        var punkte = new List<string>
        {
            tarif.NurPruefungenUndReifen
                ? $"{tarif.Erstattung * 100m:0} % auf Hauptuntersuchung, Sicherheitsprüfung und Reifen"
                : $"{tarif.Erstattung * 100m:0} % Erstattung",
        };
        // Deductible and cover lines apply to every kind except Werkstatt. Werkstatt instead says
        // whether only inspections and tyres are covered.
        if (tarif.Art != Versicherungsart.Werkstatt)
        {
            punkte.Add(tarif.SelbstbeteiligungCents > 0
                ? Steuerregeln.Betragstext(tarif.SelbstbeteiligungCents / Teiler(ats), ats) + " Selbstbeteiligung je Schaden"
                : "Keine Selbstbeteiligung");
            punkte.Add(tarif.DeckungCents > 0
                ? "Deckung bis " + Steuerregeln.Betragstext(tarif.DeckungCents / Teiler(ats), ats) + " je Schaden"
                : "Unbegrenzte Deckung");
        }
        else if (tarif.NurPruefungenUndReifen)
            punkte.Add("Andere Reparaturen zum vollen Preis");
        else
            punkte.Add("Gilt für alle Werkstattrechnungen");
        return punkte;
    }

    /// <summary>Erstattung für einen Schaden, auf dem Bankkonto (nach Selbstbeteiligung und bis zur Deckung).</summary>
    public static long ErstattungCents(Versicherungstarif tarif, long schadenCents, bool ats)
    {
        var teiler = Teiler(ats);
        var selbst = tarif.SelbstbeteiligungCents / teiler;
        var deckung = tarif.DeckungCents / teiler;
        // Example (non-ATS, Güter Basis at 70 % with a 500_00 deductible): damage 1_000_00 gives
        // (100000 − 50000) × 0.70 = 35000 cents. Damage below the deductible yields 0.
        var erstattet = (long)Math.Round(Math.Max(0, schadenCents - selbst) * tarif.Erstattung, MidpointRounding.AwayFromZero);
        // A cover of 0 means no cap.
        return deckung <= 0 ? erstattet : Math.Min(deckung, erstattet);
    }

    /// <summary>
    /// Matches case-insensitively on a leading "HU" or "SP", or "Reifen" anywhere in the text.
    /// </summary>
    public static bool IstPruefungOderReifen(string zweck) =>
        zweck.StartsWith("HU", StringComparison.OrdinalIgnoreCase) ||
        zweck.StartsWith("SP", StringComparison.OrdinalIgnoreCase) ||
        zweck.Contains("Reifen", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only purposes starting with "Strafe" are excluded.
    /// </summary>
    public static bool ZaehltFuerWerkstatt(string zweck) =>
        !zweck.StartsWith("Strafe", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The deadline is one month after the start of the month in which the damage happened.
    /// </summary>
    public static DateTime Meldefrist(DateTime schaden) => Steuerregeln.Monatsanfang(schaden).AddMonths(1);

    public static decimal Restanteil(DateTime jetzt)
    {
        var monat = Steuerregeln.Monatsanfang(jetzt);
        var naechster = monat.AddMonths(1);
        // This is the share of the span from month start to next month start that still lies ahead
        // of jetzt, rounded to 4 decimals. It can serve to prorate a charge for the rest of the
        // month.
        var rest = (decimal)(naechster - jetzt).TotalDays / (decimal)(naechster - monat).TotalDays;
        return Math.Round(rest, 4);
    }

    public static string Antragstext(Versicherungsart art, string text) => Titel(art) + ": " + text;
}
