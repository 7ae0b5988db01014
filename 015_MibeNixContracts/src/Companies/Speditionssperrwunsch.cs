namespace MibeNix.Contracts.Companies;

/// Was eine Spedition sperren will: der Grund, unter dem sie später in Logbuch und Adminliste steht.
/// Bewusst ohne Wahlmöglichkeit bei der Dauer — Sperren ist Eingreifen, nicht Lob, und eine Spedition ist kein Einzelspieler auf Zeit.
public sealed record Speditionssperrwunsch(string Grund);

/// Genug für die Kopfzeile der Adminansicht: wem die Spedition gehört, weil Sperren und Freigeben dort passieren,
/// nicht irgendwo anders — und wie es um Konto und Bewerbung dieser einen Spedition steht, ehe man sie anfasst.
public sealed class Speditionsdetails
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public string? Tag { get; init; }
    public string? Description { get; init; }
    public int MemberCount { get; init; }
    public int OwnerId { get; init; }
    public string OwnerName { get; init; } = "";
    public long KasseCents { get; init; }
    /// <summary>
    /// Decimal division keeps the cents, and a negative balance stays negative.
    /// </summary>
    public decimal KasseEuro => KasseCents / 100m;
    public bool KasseNegativ => KasseCents < 0;
    public bool AcceptsApplications { get; init; }
    public bool Locked { get; init; }
    public string? LockedReason { get; init; }
    public DateTime? LockedAt { get; init; }
    public DateTime CreatedAt { get; init; }

    /// Die beiden Kassen einzeln.
    public long KasseEts2Cents { get; init; }
    public long KasseAtsCents { get; init; }

    /// <summary>
    /// Always formatted, so a zero balance shows as "0.00 €".
    /// </summary>
    public string Ets2Text => Speditionsverwaltung.Geld(KasseEts2Cents, "€");
    /// <summary>
    /// Unlike the admin row, this line also appears when the ATS balance is zero.
    /// </summary>
    public string Atszeile => "ATS: " + Speditionsverwaltung.Geld(KasseAtsCents, "$");
}
