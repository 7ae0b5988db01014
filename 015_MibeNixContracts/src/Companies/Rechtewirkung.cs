/*
 * Turns permission bit values into readable text, and lists the UI tabs, actions and unwritten
 * dependencies that belong to each permission. Klartext names a permission from the Rechtekatalog
 * entries, and Pruefe uses it to build its hints. Pruefe takes a role's permission mask and keeps
 * each Abhaengigkeiten entry whose right is granted while the right it needs is not, checking both
 * with Rechtekatalog.Erlaubt. For example, a mask with EigeneAuftraegeAbrechnen but without
 * AuftraegeSehen yields one hint whose text ends "Die Person kommt gar nicht erst in den Reiter
 * Aufträge." Reiter and Wirkungen are fixed lookup tables.
 */
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>Die Darstellung der Ränge in Worten statt als Bits.</summary>
public static class Rechtewirkung
{
    /// <summary>Der Name aus dem Katalog, für ein einzelnes Recht oder ein Bündel.</summary>
    public static string Klartext(Recht recht)
    {
        // Erst der genaue Name, sonst der eines Eintrags, der das Recht ganz umfasst.
        var name = Rechtekatalog.AlleEintraege.FirstOrDefault(e => e.Wert == recht)?.Name;
        // Falls back to the first catalog entry, in catalog order, whose bits include every bit of
        // the given value, so a combined value with no exact entry gets the name of a bundle that
        // covers it. When several bundles cover it, the one listed first in
        // Rechtekatalog.AlleEintraege wins, so reordering the catalog can change the text shown.
        // If no entry covers it, the enum's own ToString output is returned.
        return name ?? (Rechtekatalog.AlleEintraege.FirstOrDefault(
            e => (e.Wert & recht) == recht)?.Name ?? recht.ToString());
    }

    /// <summary>Die Hinweise, die nach dem Abhaken gelten, mit Klartext.</summary>
    public static IReadOnlyList<Rechtehinweis> Pruefe(long rechte) => Abhaengigkeiten
        .Where(a => Rechtekatalog.Erlaubt(rechte, a.Recht) && !Rechtekatalog.Erlaubt(rechte, a.Braucht))
        .Select(a => new Rechtehinweis($"{Klartext(a.Recht)} ohne {Klartext(a.Braucht)}",
            $"Die Person {a.Folge}."))
        .ToList();

    /// <summary>Die Reiter, und was jeder bedeutet.</summary>
    public static readonly IReadOnlyList<Reiter> Reiter = new[]
    {
        new Reiter("Fahrt", "", [], true),
        new Reiter("Aufträge", "", [Recht.AuftraegeSehen], true),
        new Reiter("Finanzen", "", [], true),
        new Reiter("Finanzen", "Speditionskonto", [Recht.SpeditionskontoSehen], true),
        new Reiter("Spedition", "", Rechtekatalog.SpeditionsBereiche, true),
        new Reiter("Profil", "", [], true),

        new Reiter("Spedition", "Allgemein", [Recht.EinstellungenBearbeiten], true),
        new Reiter("Spedition", "Personal", [Recht.MitgliederSehen], true),
        new Reiter("Spedition", "Bewerbungen", [Recht.BewerbungenSehen], true),
        new Reiter("Spedition", "Partnerschaft", [Recht.PartnerschaftenVerwalten], true),
        new Reiter("Spedition", "Niederlassungen", [Recht.NiederlassungenSehen], true),
    };

    /// <summary>Die Aktionen, die ein Häkchen freigibt.</summary>
    public static readonly IReadOnlyList<Wirkung> Wirkungen = new[]
    {
        new Wirkung("Aufträge", "Den Reiter Aufträge öffnen", Recht.AuftraegeSehen, true),
        new Wirkung("Aufträge", "Gefahrene Touren abrechnen", Recht.EigeneAuftraegeAbrechnen, true),
        new Wirkung("Aufträge", "Schnellaufträge mit dem gemieteten LKW fahren", Recht.MitMietLkwFahren, true),
        new Wirkung("Aufträge", "Eine Nachricht bei auffälliger Abrechnung bekommen",
            Recht.FehlerhafteAbrechnungErfahren, true),

        new Wirkung("Finanzen", "Guthaben und Buchungen der Spedition sehen",
            Recht.SpeditionskontoSehen, true),
        new Wirkung("Finanzen", "Die Lohnauszahlungen mit allen Abzügen sehen",
            Recht.SpeditionskontoSehen, true),
        new Wirkung("Finanzen", "Vom Speditionskonto überweisen", Recht.AuszahlungenVornehmen, true),
        new Wirkung("Finanzen", "Ein Sparziel setzen und ändern", Recht.SpeditionszielVerwalten, true),
        new Wirkung("Finanzen", "Boni festlegen und auszahlen", Recht.BonuszahlungenVerwalten, true),
        new Wirkung("Finanzen", "Die Steuererklärung abgeben und die Rücklage einstellen", Recht.Steuer, true),
        new Wirkung("Finanzen", "Versicherungen abschließen und Schäden melden",
            Recht.Versicherungen, true),
        new Wirkung("Finanzen", "Werbung auf der Live-Karte buchen", Recht.Werbung, true),

        new Wirkung("Spedition", "Den Reiter Spedition öffnen", Recht.VerwaltungOeffnen, true),
        new Wirkung("Spedition", "Name, Beschreibung und Tarife ändern",
            Recht.EinstellungenBearbeiten, true),

        new Wirkung("Personal", "Den Bereich Personal öffnen", Recht.MitgliederSehen, true),
        new Wirkung("Personal", "Ein Mitglied in eine andere Rolle setzen", Recht.RangVerschieben, true),
        new Wirkung("Personal", "Rollen anlegen, ändern, löschen und Rechte vergeben",
            Recht.RollenVerwalten, true),
        new Wirkung("Personal", "Die Jobagentur öffnen, KI-Fahrer einstellen und kündigen",
            Recht.KiFahrerVerwalten, true),
        new Wirkung("Personal", "Das Gehalt der Rollen einstellen", Recht.Loehne, true),
        new Wirkung("Personal", "Eine Nachricht bekommen, wenn jemand geht oder entlassen wird",
            Recht.NachrichtBeiKuendigung, true),
        new Wirkung("Spedition", "Eine Mitteilung an alle Mitglieder schicken",
            Recht.AnkuendigungenVerwalten, true),
        new Wirkung("Spedition", "Eine Nachricht bekommen, wenn das Team etwas an der Spedition ändert",
            Recht.AdminNachrichtenErhalten, true),
        new Wirkung("Spedition", "Über Bewerbungen entscheiden", Recht.BewerbungenSehen, true),

        new Wirkung("Partnerschaft", "Den Bereich Partnerschaft öffnen",
            Recht.PartnerschaftenVerwalten, true),
        new Wirkung("Partnerschaft", "Andere Speditionen suchen und anfragen",
            Recht.PartnerschaftSenden, true),
        new Wirkung("Partnerschaft", "Eine Anfrage annehmen oder ablehnen",
            Recht.PartnerschaftAnnehmen, true),
        new Wirkung("Partnerschaft", "Eine Partnerschaft wieder auflösen",
            Recht.PartnerschaftBeenden, true),

        new Wirkung("Niederlassungen", "Die Standorte der Spedition sehen",
            Recht.NiederlassungenSehen, true),
        new Wirkung("Niederlassungen", "Einen Standort kaufen",
            Recht.NiederlassungAnlegen, true),
        new Wirkung("Niederlassungen", "Einen leeren Standort auflösen",
            Recht.NiederlassungEntfernen, true),
        new Wirkung("Niederlassungen", "Einen Mod-LKW in die Kaufliste aufnehmen",
            Recht.ModLkwAufnehmen, true),

        new Wirkung("Niederlassungen", "Einen LKW für sich selbst kaufen",
            Recht.EigenenLkwKaufen, true),
        new Wirkung("Niederlassungen", "Den eigenen LKW in eine andere Niederlassung stellen",
            Recht.EigenenLkwVerschieben, true),
        new Wirkung("Niederlassungen", "Jeden LKW in eine andere Niederlassung stellen",
            Recht.FremdeLkwVerschieben, true),
    };

    /// <summary>Die stillschweigenden Abhängigkeiten aus der Fachlogik.</summary>
    public static readonly IReadOnlyList<Abhaengigkeit> Abhaengigkeiten = new[]
    {
        new Abhaengigkeit(Recht.EigeneAuftraegeAbrechnen, Recht.AuftraegeSehen,
            "kommt gar nicht erst in den Reiter Aufträge"),
        new Abhaengigkeit(Recht.AuszahlungenVornehmen, Recht.SpeditionskontoSehen,
            "überweist, ohne den Kontostand zu kennen"),
        new Abhaengigkeit(Recht.SpeditionszielVerwalten, Recht.SpeditionskontoSehen,
            "setzt ein Sparziel, ohne den Kontostand zu kennen"),
        new Abhaengigkeit(Recht.BonuszahlungenVerwalten, Recht.SpeditionskontoSehen,
            "zahlt Boni aus, ohne den Kontostand zu kennen"),
        new Abhaengigkeit(Recht.Steuer, Recht.SpeditionskontoSehen,
            "erklärt die Steuer, sieht die Buchungen aber nicht"),
        new Abhaengigkeit(Recht.Loehne, Recht.MitgliederSehen,
            "legt Löhne fest, sieht das Personal aber nicht"),
        new Abhaengigkeit(Recht.Versicherungen, Recht.SpeditionskontoSehen,
            "schließt Versicherungen ab, sieht das Konto aber nicht"),
        new Abhaengigkeit(Recht.Werbung, Recht.SpeditionskontoSehen,
            "bucht Werbung, sieht das Konto aber nicht"),
        new Abhaengigkeit(Recht.LkwKaufen, Recht.FuhrparkSehen,
            "kauft LKW, sieht den Fuhrpark aber nicht"),
        new Abhaengigkeit(Recht.LkwVerwalten, Recht.FuhrparkSehen,
            "weist LKW zu, sieht den Fuhrpark aber nicht"),
        new Abhaengigkeit(Recht.LkwVerkaufen, Recht.FuhrparkSehen,
            "verkauft LKW, sieht den Fuhrpark aber nicht"),
        new Abhaengigkeit(Recht.AnhaengerKaufen, Recht.FuhrparkSehen,
            "kauft Anhänger, sieht den Fuhrpark aber nicht"),
        new Abhaengigkeit(Recht.AnhaengerVerwalten, Recht.FuhrparkSehen,
            "weist Anhänger zu, sieht den Fuhrpark aber nicht"),
        new Abhaengigkeit(Recht.AnhaengerVerkaufen, Recht.FuhrparkSehen,
            "verkauft Anhänger, sieht den Fuhrpark aber nicht"),
        new Abhaengigkeit(Recht.LkwUeberGrenzeKaufen, Recht.LkwKaufen,
            "darf die Höchstzahl überschreiten, aber gar nichts kaufen"),
        new Abhaengigkeit(Recht.EigenenLkwKaufen, Recht.FuhrparkSehen,
            "kauft einen LKW für sich, sieht den Fuhrpark aber nicht"),
        new Abhaengigkeit(Recht.EigenenLkwVerschieben, Recht.FuhrparkSehen,
            "setzt den eigenen LKW um, sieht den Fuhrpark aber nicht"),
        new Abhaengigkeit(Recht.FremdeLkwVerschieben, Recht.FuhrparkSehen,
            "setzt LKW um, sieht den Fuhrpark aber nicht"),
        new Abhaengigkeit(Recht.AnkuendigungenVerwalten, Recht.MitgliederSehen,
            "schreibt Mitteilungen, kommt aber nicht ins Personal, wo sie geschrieben werden"),
        new Abhaengigkeit(Recht.RangVerschieben, Recht.MitgliederSehen,
            "verschiebt Ränge, sieht die Mitglieder aber nicht"),
        new Abhaengigkeit(Recht.RollenVerwalten, Recht.MitgliederSehen,
            "verwaltet Rechte, sieht die Rollen aber nicht"),
        new Abhaengigkeit(Recht.PartnerschaftSenden, Recht.PartnerschaftenVerwalten,
            "fragt Partnerschaften an, sieht den Bereich aber nicht"),
        new Abhaengigkeit(Recht.PartnerschaftAnnehmen, Recht.PartnerschaftenVerwalten,
            "entscheidet über Anfragen, sieht sie aber nicht"),
        new Abhaengigkeit(Recht.PartnerschaftBeenden, Recht.PartnerschaftenVerwalten,
            "löst Partnerschaften auf, sieht sie aber nicht"),
        new Abhaengigkeit(Recht.NiederlassungAnlegen, Recht.NiederlassungenSehen,
            "kauft Standorte, sieht die vorhandenen aber nicht"),
        new Abhaengigkeit(Recht.NiederlassungEntfernen, Recht.NiederlassungenSehen,
            "löst Standorte auf, sieht sie aber nicht"),
        new Abhaengigkeit(Recht.ModLkwAufnehmen, Recht.NiederlassungenSehen,
            "trägt Mod-LKW ein, kommt aber nicht in die Niederlassungen, wo die Kaufliste liegt"),

        new Abhaengigkeit(Recht.ErsatzteileBestellen, Recht.NiederlassungenSehen,
            "bestellt Ersatzteile, kommt aber nicht ins Lager der Niederlassung"),
        new Abhaengigkeit(Recht.Reparieren, Recht.NiederlassungenSehen,
            "beauftragt Reparaturen, kommt aber nicht in die Werkstatt der Niederlassung"),
        new Abhaengigkeit(Recht.PruefungenBeauftragen, Recht.NiederlassungenSehen,
            "beauftragt Prüfungen, kommt aber nicht in die Werkstatt der Niederlassung"),
        new Abhaengigkeit(Recht.Mechaniker, Recht.NiederlassungenSehen,
            "übernimmt Werkstattaufträge, kommt aber nicht in die Werkstatt der Niederlassung"),
    };
}
