/*
 * Defines the catalogue of rights a company role can hold, as flag values of the Recht enum, each
 * grouped and given a label and a description for the roles view. A set of held rights is stored
 * as one long bit mask, and Erlaubt is the single test of whether a mask contains a requested
 * right; DarfInDieSpedition and Reiter.Offen both build on it. Gruppen is the source from which
 * AlleEintraege and the cached GelisteteWerte are derived, while Alle is derived from the enum
 * itself, so it can include bits that no entry lists.
 */
using System.Text.Json.Serialization;

namespace MibeNix.Contracts.Companies;

/// <summary>
///     Alle einstellbaren Rechte einer Spedition, gruppiert wie sie in der Rollen-Ansicht erscheinen.
/// </summary>
public static class Rechtekatalog
{
    /// <summary>
    /// Because this is a const, its value is compiled into any other assembly that reads it, so
    /// changing it here only reaches those assemblies once they are rebuilt.
    /// </summary>
    public const int HoechstesBit = 61;

    /// <summary>
    /// Expression-bodied, so every read builds a new list with new groups and entries; two reads
    /// are equal in content but not the same objects. An entry may carry two flags OR-ed together,
    /// as Aufträge abrechnen and Bewerbungen verwalten do, so that entry grants or tests both bits
    /// at once. The order of groups and entries here is the order callers receive.
    /// </summary>
    public static IReadOnlyList<Rechtegruppe> Gruppen =>
    [
        new(Anzeigetext.Text("Aufträge"), Anzeigetext.Text("Die gefahrenen Touren und ihre Abrechnung"),
        [
            new Rechteeintrag(Recht.AuftraegeSehen, Anzeigetext.Text("Aufträge sehen"),
                Anzeigetext.Text("Öffnet den Reiter Aufträge mit den gefahrenen Touren der Spedition")),
            new Rechteeintrag(Recht.FremdeAuftraegeAbrechnen | Recht.EigeneAuftraegeAbrechnen,
                Anzeigetext.Text("Aufträge abrechnen"),
                Anzeigetext.Text("Gefahrene Touren abrechnen und das Geld gutschreiben, eigene wie fremde")),
            new Rechteeintrag(Recht.MitMietLkwFahren, Anzeigetext.Text("Schnellaufträge fahren"),
                Anzeigetext.Text("Aufträge mit dem gemieteten LKW aus dem Schnellauftrag fahren")),
            new Rechteeintrag(Recht.FehlerhafteAbrechnungErfahren,
                Anzeigetext.Text("Bei auffälliger Abrechnung benachrichtigt werden"),
                Anzeigetext.Text("Eine Nachricht bekommen, wenn ein abgelieferter Auftrag nicht stimmen kann"))
        ]),
        new Rechtegruppe(Anzeigetext.Text("Partnerschaft"), Anzeigetext.Text("Die Zusammenarbeit mit anderen Speditionen"),
        [
            new Rechteeintrag(Recht.PartnerschaftenVerwalten, Anzeigetext.Text("Partnerschaft sehen"),
                Anzeigetext.Text("Zeigt den Bereich Partnerschaft mit allen Partnern und Anfragen")),
            new Rechteeintrag(Recht.PartnerschaftSenden, Anzeigetext.Text("Partnerschaft anfragen"),
                Anzeigetext.Text("Andere Speditionen suchen und ihnen eine Anfrage schicken")),
            new Rechteeintrag(Recht.PartnerschaftAnnehmen, Anzeigetext.Text("Partnerschaft annehmen"),
                Anzeigetext.Text("Eingegangene Anfragen annehmen oder ablehnen")),
            new Rechteeintrag(Recht.PartnerschaftBeenden, Anzeigetext.Text("Partnerschaft beenden"),
                Anzeigetext.Text("Eine bestehende Partnerschaft wieder auflösen"))
        ]),
        new Rechtegruppe(Anzeigetext.Text("Personal"), Anzeigetext.Text("Mitglieder, Ränge und Rechte"),
        [
            new Rechteeintrag(Recht.MitgliederSehen, Anzeigetext.Text("Personal sehen"),
                Anzeigetext.Text("Zeigt den Bereich Personal mit allen Mitgliedern und ihren Rollen")),
            new Rechteeintrag(Recht.RangVerschieben, Anzeigetext.Text("Rang verschieben"),
                Anzeigetext.Text("Mitglieder in eine andere Rolle setzen")),
            new Rechteeintrag(Recht.MitgliederEntlassen, Anzeigetext.Text("Mitglieder entlassen"),
                Anzeigetext.Text("Jemanden aus der Spedition entfernen")),
            new Rechteeintrag(Recht.NachrichtBeiKuendigung, Anzeigetext.Text("Bei Austritt benachrichtigt werden"),
                Anzeigetext.Text("Eine Nachricht bekommen, wenn jemand die Spedition verlässt oder entlassen wird")),
            new Rechteeintrag(Recht.RollenVerwalten, Anzeigetext.Text("Rechte verwalten"),
                Anzeigetext.Text("Rollen anlegen, umbenennen, löschen und ihre Rechte festlegen")),
            new Rechteeintrag(Recht.KiFahrerVerwalten, Anzeigetext.Text("KI-Fahrer einstellen"),
                Anzeigetext.Text("Öffnet die Jobagentur, stellt KI-Fahrer ein und kündigt sie wieder"))
        ]),
        new Rechtegruppe(Anzeigetext.Text("Finanzen"), Anzeigetext.Text("Konten, Überweisungen und Buchungen"),
        [
            new Rechteeintrag(Recht.SpeditionskontoSehen, Anzeigetext.Text("Speditionskonten sehen"),
                Anzeigetext.Text("Guthaben, Buchungen und Löhne der Spedition einsehen")),
            new Rechteeintrag(Recht.AuszahlungenVornehmen, Anzeigetext.Text("Überweisungen tätigen"),
                Anzeigetext.Text("Geld vom Speditionskonto überweisen")),
            new Rechteeintrag(Recht.SpeditionszielVerwalten, Anzeigetext.Text("Speditionsziel verwalten"),
                Anzeigetext.Text("Ein Sparziel setzen und ändern")),
            new Rechteeintrag(Recht.BonuszahlungenVerwalten, Anzeigetext.Text("Bonuszahlungen verwalten"),
                Anzeigetext.Text("Boni festlegen und auszahlen")),
            new Rechteeintrag(Recht.Steuer, Anzeigetext.Text("Steuer erklären"),
                Anzeigetext.Text(
                    "Die monatliche Steuererklärung abgeben und die Steuerrücklage einstellen")),
            new Rechteeintrag(Recht.Loehne, Anzeigetext.Text("Löhne festlegen"),
                Anzeigetext.Text("Das Gehalt jeder Rolle im Rolleneditor einstellen")),
            new Rechteeintrag(Recht.Versicherungen, Anzeigetext.Text("Versicherungen verwalten"),
                Anzeigetext.Text(
                    "Versicherungen abschließen und wechseln und Schäden zur Erstattung melden")),
            new Rechteeintrag(Recht.Werbung, Anzeigetext.Text("Werbung buchen"),
                Anzeigetext.Text("Banner und großes Logo auf der Live-Karte buchen und verlängern"))
        ]),
        new Rechtegruppe(Anzeigetext.Text("Niederlassungen"), Anzeigetext.Text("Standorte der Spedition"),
        [
            new Rechteeintrag(Recht.NiederlassungenSehen, Anzeigetext.Text("Niederlassungen sehen"),
                Anzeigetext.Text("Zeigt den Bereich mit allen Standorten")),
            new Rechteeintrag(Recht.NiederlassungAnlegen, Anzeigetext.Text("Niederlassung kaufen"),
                Anzeigetext.Text("Einen neuen Standort auf Kosten der Spedition kaufen")),
            new Rechteeintrag(Recht.NiederlassungEntfernen, Anzeigetext.Text("Niederlassung auflösen"),
                Anzeigetext.Text("Einen leeren Standort wieder abgeben"))
        ]),
        new Rechtegruppe(Anzeigetext.Text("Fuhrpark"), Anzeigetext.Text("Die Fahrzeuge der Spedition in den Niederlassungen"),
        [
            new Rechteeintrag(Recht.FuhrparkSehen, Anzeigetext.Text("Fuhrpark sehen"),
                Anzeigetext.Text("Zeigt LKW und Anhänger der Niederlassungen mit ihren Fahrern")),
            new Rechteeintrag(Recht.ErsatzteileBestellen, Anzeigetext.Text("Ersatzteile bestellen"),
                Anzeigetext.Text(
                    "Teile für das Lager der Niederlassung bestellen, bezahlt aus der Speditionskasse")),
            new Rechteeintrag(Recht.Reparieren, Anzeigetext.Text("Reparaturen beauftragen"),
                Anzeigetext.Text(
                    "Schäden beheben lassen, mit Teilen aus dem Lager oder in einer fremden Werkstatt")),
            new Rechteeintrag(Recht.PruefungenBeauftragen, Anzeigetext.Text("Prüfungen beauftragen"),
                Anzeigetext.Text("Sicherheitsprüfung und Hauptuntersuchung bezahlen und eintragen")),
            new Rechteeintrag(Recht.Mechaniker, Anzeigetext.Text("Mechaniker"),
                Anzeigetext.Text(
                    "Werkstattaufträge übernehmen und abarbeiten. Ohne Mechaniker geht nur die fremde Werkstatt")),
            new Rechteeintrag(Recht.LkwKaufen, Anzeigetext.Text("LKW kaufen"),
                Anzeigetext.Text("Einen LKW auf Kosten der Spedition kaufen")),
            new Rechteeintrag(Recht.EigenenLkwKaufen, Anzeigetext.Text("Eigenen LKW kaufen"),
                Anzeigetext.Text(
                    "Einen LKW auf Kosten der Spedition für sich selbst kaufen, bis zur Höchstzahl je Fahrer")),
            new Rechteeintrag(Recht.LkwVerwalten, Anzeigetext.Text("LKW zuweisen"),
                Anzeigetext.Text("Einen LKW einem Fahrer geben oder ihm wieder wegnehmen")),
            new Rechteeintrag(Recht.EigenenLkwVerschieben, Anzeigetext.Text("Eigenen LKW umsetzen"),
                Anzeigetext.Text("Den eigenen LKW in eine andere Niederlassung stellen")),
            new Rechteeintrag(Recht.FremdeLkwVerschieben, Anzeigetext.Text("LKW umsetzen"),
                Anzeigetext.Text(
                    "Jeden LKW der Spedition in eine andere Niederlassung stellen, ohne ihn neu zuzuweisen")),
            new Rechteeintrag(Recht.LkwVerkaufen, Anzeigetext.Text("LKW verkaufen"),
                Anzeigetext.Text("Einen LKW der Spedition wieder abstoßen")),
            new Rechteeintrag(Recht.AnhaengerKaufen, Anzeigetext.Text("Anhänger kaufen"),
                Anzeigetext.Text("Einen Anhänger auf Kosten der Spedition kaufen")),
            new Rechteeintrag(Recht.AnhaengerVerwalten, Anzeigetext.Text("Anhänger zuweisen"),
                Anzeigetext.Text("Einen Anhänger einem Fahrer geben oder ihm wieder wegnehmen")),
            new Rechteeintrag(Recht.AnhaengerVerkaufen, Anzeigetext.Text("Anhänger verkaufen"),
                Anzeigetext.Text("Einen Anhänger der Spedition wieder abstoßen")),
            new Rechteeintrag(Recht.LkwUeberGrenzeKaufen, Anzeigetext.Text("Über die Höchstzahl hinaus kaufen"),
                Anzeigetext.Text("Mehr Fahrzeuge kaufen, als die Niederlassung Plätze hat")),
            new Rechteeintrag(Recht.ModLkwAufnehmen, Anzeigetext.Text("Mod-LKW aufnehmen"),
                Anzeigetext.Text(
                    "Einen LKW aus einem Mod in die Kaufliste der Spedition eintragen. Danach kann ihn jeder kaufen und zuweisen, der das darf"))
        ]),
        new Rechtegruppe(Anzeigetext.Text("Dispo"), Anzeigetext.Text("Fahraufträge planen und an die Fahrer verteilen"),
        [
            new Rechteeintrag(Recht.DispoSehen, Anzeigetext.Text("Dispo sehen"),
                Anzeigetext.Text(
                    "Öffnet die Dispo mit allen Fahraufträgen, dem Frachtmarkt und dem Lager, ohne etwas zu ändern")),
            new Rechteeintrag(Recht.Disposition, Anzeigetext.Text("Dispo planen"),
                Anzeigetext.Text(
                    "Fahraufträge anlegen, Fahrern zuteilen, Etappen festlegen und verschieben")),
            new Rechteeintrag(Recht.DispoFrachtmarkt, Anzeigetext.Text("Frachtmarkt nutzen"),
                Anzeigetext.Text(
                    "Aufträge aus dem Frachtmarkt für die Spedition übernehmen")),
            new Rechteeintrag(Recht.DispoLoeschen, Anzeigetext.Text("Fahraufträge löschen"),
                Anzeigetext.Text(
                    "Offene Fahraufträge löschen. Ab der ersten Fahrt kostet das eine Strafe"))
        ]),
        new Rechtegruppe(Anzeigetext.Text("Spedition"), Anzeigetext.Text("Der Verwaltungsbereich der Spedition"),
        [
            new Rechteeintrag(Recht.VerwaltungOeffnen, Anzeigetext.Text("Spedition sehen"),
                Anzeigetext.Text("Öffnet den Reiter Spedition")),
            new Rechteeintrag(Recht.EinstellungenBearbeiten, Anzeigetext.Text("Spedition verwalten"),
                Anzeigetext.Text(
                    "Zeigt Allgemein und lässt Name, Beschreibung und Tarife ändern")),
            new Rechteeintrag(Recht.BewerbungenSehen | Recht.BewerbungenVerwalten,
                Anzeigetext.Text("Bewerbungen verwalten"),
                Anzeigetext.Text("Zeigt Bewerbungen und lässt sie annehmen oder ablehnen")),
            new Rechteeintrag(Recht.AnkuendigungenVerwalten, Anzeigetext.Text("Mitteilungen schreiben"),
                Anzeigetext.Text("Eine Nachricht an alle Mitglieder schicken, ins Postfach und aufs Handy")),
            new Rechteeintrag(Recht.AdminNachrichtenErhalten, Anzeigetext.Text("Systemnachrichten erhalten"),
                Anzeigetext.Text(
                    "Eine Nachricht bekommen, wenn das Team von MibeNix etwas an der Spedition ändert"))
        ])
    ];

    // Alle Gruppen zusammen, für Code der über die Rechte läuft, statt einzelne Gruppen zu verweisen.
    public static IEnumerable<Rechteeintrag> AlleEintraege => Gruppen.SelectMany(gruppe => gruppe.Eintraege);

    // Jedes Bit, das die Aufzählung der Rechte kennt.
    public static readonly long Alle = Enum.GetValues<Recht>()
        .Where(recht => (long)recht != 0)
        .Aggregate(0L, (gesammelt, recht) => gesammelt | (long)recht);

    /// <summary>
    /// Kept as a raw bit mask rather than built from named Recht values, so it is handled like any
    /// stored set of held rights and can be passed to Erlaubt or DarfInDieSpedition directly.
    /// </summary>
    public static readonly long FahrerStandard = 6597069766786L;

    /// <summary>
    /// The seven rights that each open some part of the company area. Holding any one of them is
    /// enough for DarfInDieSpedition, so adding a right here widens who gets in.
    /// </summary>
    public static readonly Recht[] SpeditionsBereiche =
    [
        Recht.VerwaltungOeffnen,
        Recht.EinstellungenBearbeiten,
        Recht.MitgliederSehen,
        Recht.BewerbungenSehen,
        Recht.PartnerschaftenVerwalten,
        Recht.NiederlassungenSehen,
        Recht.KiFahrerVerwalten
    ];

    /// <summary>
    /// Reads Gruppen once, during static initialisation, and flattens every entry's value into one
    /// array. Combined entries stay as one combined value rather than being split into single bits,
    /// which is what lets Gelistet accept a single bit that only appears inside such a combination.
    /// </summary>
    private static readonly Recht[] GelisteteWerte = Gruppen
        .SelectMany(gruppe => gruppe.Eintraege).Select(eintrag => eintrag.Wert).ToArray();

    /// <summary>
    /// True as soon as the held mask fully contains one of the SpeditionsBereiche rights. Any stops
    /// at the first match, so the order of that array only affects speed, not the result.
    /// </summary>
    public static bool DarfInDieSpedition(long gehalten)
    {
        return SpeditionsBereiche.Any(recht => Erlaubt(gehalten, recht));
    }

    /// <summary>
    /// Every bit of the requested value must be present in the held mask, not just one. For a
    /// combined request such as Recht.BewerbungenSehen | Recht.BewerbungenVerwalten, a mask that
    /// holds only one of the two fails, because the masked result then differs from the request. A
    /// request whose value is 0 always passes, since 0 &amp; x == 0.
    /// </summary>
    public static bool Erlaubt(long gehalten, Recht gewuenscht)
    {
        return (gehalten & (long)gewuenscht) == (long)gewuenscht;
    }

    /// <summary>
    /// Tells whether a right shows up somewhere in the catalogue.
    /// </summary>
    public static bool Gelistet(Recht recht)
    {
        // Zero is rejected up front because otherwise the test below, (wert & 0) == 0, would be
        // true for every entry and an empty value would count as listed.
        if ((long)recht == 0)
            return false;

        // A value counts as listed when a single entry's value contains all of its bits. So
        // Recht.EigeneAuftraegeAbrechnen alone is listed because the combined Aufträge abrechnen
        // entry holds its bit. A value whose bits are spread over several entries is not listed,
        // since each entry is tested on its own.
        return GelisteteWerte.Any(wert => (wert & recht) == recht);
    }
}
