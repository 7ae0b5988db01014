namespace MibeNix.Contracts.Companies;

/// <summary>Genug für die Zeile im Verwaltungsbrett.</summary>
public sealed class Speditionsadminzeile
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public string? Tag { get; init; }
    public string Besitzer { get; init; } = "";
    public int MemberCount { get; init; }
    public long KasseCents { get; init; }
    /// <summary>
    /// Decimal division keeps the cents: -250 gives -2.50.
    /// </summary>
    public decimal KasseEuro => KasseCents / 100m;
    public bool KasseNegativ => KasseCents < 0;
    public bool AcceptsApplications { get; init; }
    public int OffeneBewerbungen { get; init; }
    public bool Locked { get; init; }
    public DateTime CreatedAt { get; init; }

    /// Die beiden Kassen einzeln, damit sie nie zu einer Summe verrechnet werden.
    public long KasseEts2Cents { get; init; }
    public long KasseAtsCents { get; init; }

    /// Fahrten der letzten sieben Tage und der jüngste Eingang — die Grundlage der Sortierung nach Aktivität.
    public int FahrtenWoche { get; init; }
    public DateTime? ZuletztAktiv { get; init; }

    /// Der Krankenstand: was gerade liegt, aber nichts einbringt.
    public int Lkw { get; init; }
    public int Anhaenger { get; init; }
    public int MitFahrer { get; init; }
    public int OhneFahrer { get; init; }
    public int Miete { get; init; }
    public int Werkstatt { get; init; }
    public int Panne { get; init; }
    public int SteuerOffen { get; init; }

    public bool SteuerFehlt => SteuerOffen > 0;

    /// Die Zeile, die das Brett zeigt: das Tag vor den Namen, wo einer hat.
    public string Kopf => string.IsNullOrEmpty(Tag) ? Name : "[" + Tag + "] " + Name;

    public string Ets2Text => Speditionsverwaltung.Geld(KasseEts2Cents, "€");
    public bool Ets2Negativ => KasseEts2Cents < 0;
    /// <summary>
    /// An ATS balance of exactly zero shows nothing, whereas the ETS2 text always shows a value,
    /// even "0.00 €".
    /// </summary>
    public string AtsText => KasseAtsCents == 0 ? "" : Speditionsverwaltung.Geld(KasseAtsCents, "$");
    public bool AtsNegativ => KasseAtsCents < 0;

    /// Die flache Zeile darunter: wer führt, wie viele da sind, wann zuletzt etwas lief.
    public string Unterzeile
    {
        get
        {
            var teil = new List<string>
            {
                Besitzer.Length > 0 ? Besitzer : "ohne Besitzer",
                MemberCount == 1 ? "1 Mitglied" : MemberCount + " Mitglieder",
                FahrtenWoche == 1 ? "1 Fahrt in 7 Tagen" : FahrtenWoche + " Fahrten in 7 Tagen"
            };

            // The stored time is taken as UTC whatever its Kind says, and only then converted to
            // local time for the date.
            teil.Add(ZuletztAktiv is { } zeit
                ? "zuletzt " + DateTime.SpecifyKind(zeit, DateTimeKind.Utc).ToLocalTime().ToString("dd.MM.yyyy")
                : "noch keine Fahrt");

            // This part is left out entirely when nothing is open, so the line has four or five
            // parts.
            if (OffeneBewerbungen > 0)
                teil.Add(OffeneBewerbungen == 1 ? "1 Bewerbung offen" : OffeneBewerbungen + " Bewerbungen offen");

            return string.Join(" · ", teil);
        }
    }
}
