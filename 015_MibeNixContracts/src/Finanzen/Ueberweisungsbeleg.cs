using System.Globalization;

namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Was beim Server bei jeder Überweisung ankommt. Der Beleg ist das
/// Gegenstück zur Nachricht: Die Nachricht sagt dem Empfänger, <b>dass</b>
/// überwiesen wurde, der Beleg ist das, was der Überweisende hinterher
/// vorzeigen kann.
///
/// <para>Die Zahlen werden schon beim Schreiben festgehalten. Ein Konto kann
/// sich ändern, ein Abgleich ebenso, und ein Beleg, der seine eigenen Zahlen
/// nachträglich neu errechnet, kontrolliert gar nichts.</para>
/// </summary>
public sealed record Ueberweisungsbeleg(
    string Nummer,
    DateTime Zeitpunkt,

    string VonName,
    string VonIban,
    /// <summary>Spielwährung des absendenden Kontos.</summary>
    string VonSpiel,

    string AnName,
    string AnIban,
    /// <summary>Spielwährung des empfangenden Kontos.</summary>
    string AnSpiel,
    string AnArt,

    /// <b>In der Spielwährung des absendenden Kontos.</b>
    long BetragCents,
    /// <b>In der Spielwährung des empfangenden Kontos.</b>
    long ZielCents,
    string Zweck,
    long KontostandDanachCents)
{
    /// <summary>Der überwiesene Betrag in <see cref="VonSpiel"/>.</summary>
    public decimal Betrag => BetragCents / 100m;

    /// <summary>Der gutgeschriebene Betrag in <see cref="AnSpiel"/>. Bei
    /// gleicher Währung derselbe wie <see cref="Betrag"/>.</summary>
    public decimal ZielBetrag => ZielCents / 100m;

    /// <summary>Der Kontostand nach der Überweisung, in <see cref="VonSpiel"/>.</summary>
    public decimal KontostandDanach => KontostandDanachCents / 100m;

    /// <summary>
    /// Ob diese Überweisung über die Spielgrenze lief. Alles, was der Beleg
    /// zeigt, will beantworten können, <b>warum</b> der Empfänger etwas anderes
    /// bekommt als abgebucht wird.
    /// </summary>
    public bool WirdUmgerechnet => Waehrung.Normalisiere(VonSpiel) != Waehrung.Normalisiere(AnSpiel);

    /// <summary>Der abgebuchte Betrag mit seiner Spielwährung, etwa „10,00 €".</summary>
    public string Betragtext => Ueberweisungsregeln.Betragtext(BetragCents, VonSpiel);

    /// <summary>Der gutgeschriebene Betrag mit seiner Spielwährung.</summary>
    public string Zieltext => Ueberweisungsregeln.Betragtext(ZielCents, AnSpiel);

    /// <summary>
    /// Shown in the sending account's currency, since KontostandDanachCents is the sender's
    /// balance; rendering it with AnSpiel would mislabel it whenever WirdUmgerechnet is true. Like
    /// the other texts, it formats stored cents and recalculates nothing.
    /// </summary>
    public string Standtext => Ueberweisungsregeln.Betragtext(KontostandDanachCents, VonSpiel);

    /// <summary>Der Zeitpunkt in Ortszeit, etwa „28.06.2026 20:15".</summary>
    public string Zeittext => Zeitpunkt.ToLocalTime()
        .ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
}
