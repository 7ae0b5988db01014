/*
 * Plain data types for one company's page and its cash book, set once through init and then only
 * read. The few computed members hand off to Speditionseingriffe and Kassenarten, so the rules for
 * reversing a booking and the German category names live in one place.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Eine Spedition, ganz. Was die Seite einer Spedition zeigt und der Admin an ihr tut.
/// </summary>
public sealed class Speditionsseite
{
    public int Id { get; init; }
    public string Tag { get; init; }
    public string Beschreibung { get; init; }
    public int OwnerId { get; init; }
    public int Mitglieder { get; init; }
    public DateTime Gegruendet { get; init; }
    public bool IstBus { get; init; }
    /// <summary>
    /// Both balances are in cents. Speditionseingriffe.Geld divides by 100 and adds "$" when its
    /// ats flag is true, otherwise "€", so 123456 shows as 1,234.56 with separators from the
    /// current culture.
    /// </summary>
    public long KasseEts2Cents { get; init; }
    public long KasseAtsCents { get; init; }
    public bool Locked { get; init; }
    public string LockedReason { get; init; }
    public DateTime? LockedAt { get; init; }
    /// <summary>Wer sie gesperrt hat.</summary>
    public string GesperrtVon { get; init; }
    public long Einnahmen30Cents { get; init; }
    public long Ausgaben30Cents { get; init; }
    public DateTime? Steuermonat { get; init; }
    public bool SteuerAbgegeben { get; init; }
    /// <summary>
    /// True only when a tax month is set and no return is recorded for it; with no Steuermonat
    /// nothing counts as missing.
    /// </summary>
    public bool SteuerFehlt => Steuermonat != null && !SteuerAbgegeben;
    public long? LetzteSteuerCents { get; init; }
    public DateTime? LetzterBescheid { get; init; }
    public int DarlehenOffen { get; init; }
    public long DarlehenRestCents { get; init; }
    /// <summary>Die Regeln dieser einen Spedition.</summary>
    public SpeditionRow Regeln { get; init; }
    public bool HatWebhook { get; init; }
    public string Name { get; init; } = "";
    public string Inhaber { get; init; } = "";
    /// <summary>
    /// The array members start out empty rather than null, so they can be looped over even when
    /// never set.
    /// </summary>
    public int[] FahrtenWochen { get; init; } = [];
    public Speditionsrolle[] Rollen { get; init; } = [];
    public Adminmitglied[] Mitgliederliste { get; init; } = [];
}

public sealed class Speditionsrolle
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public decimal Gehalt { get; init; }
    public bool IstInhaberrolle { get; init; }
    public int Reihenfolge { get; init; }
}

public sealed class Adminmitglied
{
    public int UserId { get; init; }
    public int? RolleId { get; init; }
    public string Rolle { get; init; }
    public string Name { get; init; } = "";
    public bool IstInhaber { get; init; }
    public DateTime? Zuletzt { get; init; }
    public int Fahrten30 { get; init; }
    public int Bussgelder30 { get; init; }
    public decimal Gehalt { get; init; }
}

/// <summary>
/// Die Kasse einer Spedition, die ganze Geschichte, und was in welcher Art dasteht.
/// </summary>
public sealed class Speditionskasse
{
    public bool Ats { get; init; }
    public int Tage { get; init; }
    public long StandCents { get; init; }
    public Kassenartzeile[] Arten { get; init; } = [];
    public Speditionsbuchung[] Buchungen { get; init; } = [];
}

public sealed class Kassenartzeile
{
    /// <summary>
    /// With the default empty Art, Name falls through to "Sonstiges".
    /// </summary>
    public string Art { get; init; } = "";
    public long Cents { get; init; }
    /// <summary>Die Art auf Deutsch.</summary>
    public string Name => Kassenarten.Name(Art, Cents);
}

public sealed class Speditionsbuchung
{
    public int Id { get; init; }
    public long AmountCents { get; init; }
    public string Reference { get; init; }
    /// <summary>
    /// Only the type "Admin" can ever be reversed. Artname chooses the label by sign for some
    /// types: "Truck" with +5000 cents reads "LKW verkauft", with -5000 "LKW gekauft". An unknown
    /// non-empty type is shown as it is, and a null or empty one becomes "Sonstiges".
    /// </summary>
    public string Type { get; init; }
    public string DriverName { get; init; }
    public DateTime CreatedAt { get; init; }
    /// <summary>
    /// A non-null Rueckbuchung makes IstZurueckgebucht true. Both this and a non-null
    /// RueckbuchungVon make KannZurueck false, so a reversal can itself never be reversed.
    /// </summary>
    public int? Rueckbuchung { get; init; }
    public int? RueckbuchungVon { get; init; }

    /// <summary>Nicht mehrfach zurückbuchen.</summary>
    public bool KannZurueck => Speditionseingriffe.KannZurueckbuchen(Type, Rueckbuchung, RueckbuchungVon);

    /// <summary>Zu dieser Buchung gibt es schon die Rückbuchung.</summary>
    public bool IstZurueckgebucht => Rueckbuchung is not null;

    /// <summary>Die Art auf Deutsch, bei manchen Arten nach dem Vorzeichen des Betrags.</summary>
    public string Artname => Kassenarten.Name(Type, AmountCents);
}

/// <summary>
/// Die Regeln, die für eine Spedition gewünscht werden.
/// </summary>
public sealed record Speditionsregelwunsch(
    decimal SpesenProTag,
    int MaxLkwProFahrer,
    int HoechstTempoEts2,
    int HoechstTempoAts,
    int SchadensberichtAb,
    decimal AbkuehlungProKm,
    decimal Mietpreis,
    decimal Stornogebuehr,
    bool MautZahltFahrer,
    int BussgeldRegel,
    int KmZeitraum,
    int Lohntag,
    bool LkwDarlehen,
    int Darlehensaustritt,
    bool WebhookBehalten);
