// Stand-in for the program's web service: the company gate (api/companies/*, api/applications/*).
using MibeNix.Contracts.Companies;

namespace MibeNix.Stubs.Dienst.Routen;

public static class Firmen
{
    public static void Melde(WebApplication app)
    {
        app.MapGet("api/companies/search", (string? q, Ich ich) => ich.Lager.Firmen
            .Where(f => string.IsNullOrWhiteSpace(q) || f.Name.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase)
                                                     || f.Tag.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase))
            .Select(f => Zusammenfassung(ich.Lager, f)).ToArray());

        app.MapPost("api/companies", (CreateCompanyRequest wunsch, Ich ich, Melder melder) =>
        {
            var l = ich.Lager;
            if (wunsch.Name.Trim().Length == 0 || wunsch.Tag.Trim().Length == 0) throw Fehler.Ungueltig("invalid_name");
            if (l.AktiveFirma(ich.Nutzer, wunsch.Art) is { } alt && alt.Art == wunsch.Art) throw Fehler.Ungueltig("schon_in_firma");
            // Den Namen darf keine andere Firma tragen (Antragsregeln: eindeutig prüft erst der Server); das Tor zeigt die Meldung.
            if (l.Firmen.Any(f => string.Equals(Antragsregeln.Bereinigt(f.Name), Antragsregeln.Bereinigt(wunsch.Name), StringComparison.OrdinalIgnoreCase)))
                throw Fehler.Ungueltig("name_vergeben", "Diesen Namen gibt es schon. Bitte einen anderen wählen.");
            var firma = new Firma
            {
                Id = l.NeueId(), Name = wunsch.Name.Trim(), Tag = wunsch.Tag.Trim(), Beschreibung = wunsch.Description,
                Art = wunsch.Art, InhaberId = ich.Nutzer.Id,
            };
            l.Firmen.Add(firma);
            var leitung = new Rolle
            {
                Id = l.NeueId(), FirmaId = firma.Id, Name = "Geschäftsführung", Farbe = "#E0B040",
                Rechte = Rechtekatalog.Alle, IstInhaberrolle = true, Reihenfolge = 0,
            };
            l.Rollen.Add(leitung);
            l.Rollen.Add(new Rolle
            {
                Id = l.NeueId(), FirmaId = firma.Id, Name = "Fahrer", Rechte = Rechtekatalog.FahrerStandard,
                IstStandard = true, Reihenfolge = 1,
            });
            l.Mitglieder.Add(new Mitglied { NutzerId = ich.Nutzer.Id, FirmaId = firma.Id, RolleId = leitung.Id });
            ich.Nutzer.Aktiv = firma.Art;
            melder.FahrerGeaendert(firma.Id);
            return l.Sitzungsnutzer(ich.Nutzer);
        });

        app.MapPost("api/companies/wechsel", (Firmenwechsel wunsch, Ich ich) =>
        {
            if (ich.Lager.AktiveFirma(ich.Nutzer, wunsch.Art)?.Art != wunsch.Art) throw Fehler.Verboten();
            ich.Nutzer.Aktiv = wunsch.Art;
            return ich.Lager.Sitzungsnutzer(ich.Nutzer);
        });

        app.MapPost("api/companies/leave", (LeaveCompanyRequest wunsch, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma;
            ich.Lager.Mitglieder.Remove(ich.Lager.MitgliedMit(firma.Id, ich.Nutzer.Id));
            Personal.Freigeben(ich.Lager, firma.Id, ich.Nutzer.Id);
            Personal.Kuendigung(ich, melder, firma.Id, $"{ich.Nutzer.Name} hat {firma.Name} verlassen", wunsch.Message);
            melder.FahrerGeaendert(firma.Id);
            return ich.Lager.Sitzungsnutzer(ich.Nutzer);
        });

        app.MapGet("api/companies/applications", (Ich ich) => Eingegangen(ich));

        // — Bewerbungen —

        app.MapGet("api/applications/mine", (Ich ich) => Eigene(ich));

        app.MapPost("api/applications", (ApplyRequest wunsch, Ich ich, Melder melder) =>
        {
            var firma = ich.Lager.FirmaMit(wunsch.CompanyId);
            ich.Lager.Bewerbungen.Add(new Bewerbung
                { Id = ich.Lager.NeueId(), NutzerId = ich.Nutzer.Id, FirmaId = firma.Id, Nachricht = wunsch.Message });
            melder.AnFirma(firma.Id, "BewerbungEingegangen", ich.Nutzer.Name, wunsch.Message);
            melder.AnFirma(firma.Id, "ZaehlerGeaendert");
            return Eigene(ich);
        });

        app.MapDelete("api/applications/{id:int}", (int id, Ich ich, Melder melder) =>
        {
            var bewerbung = Bewerbung(ich, id, eigene: true);
            ich.Lager.Bewerbungen.Remove(bewerbung);
            melder.AnFirma(bewerbung.FirmaId, "ZaehlerGeaendert");
            return Eigene(ich);
        });

        app.MapPost("api/applications/{id:int}/confirm", (int id, Ich ich, Melder melder) =>
        {
            var l = ich.Lager;
            var bewerbung = Bewerbung(ich, id, eigene: true);
            if (bewerbung.Stand != ApplicationState.Accepted) throw Fehler.Verboten();
            var firma = l.FirmaMit(bewerbung.FirmaId);
            var start = l.Rollen.Where(r => r.FirmaId == firma.Id).OrderBy(r => !r.IstStandard).First();
            l.Bewerbungen.RemoveAll(b => b.NutzerId == ich.Nutzer.Id
                                         && l.Firmen.FirstOrDefault(f => f.Id == b.FirmaId)?.Art == firma.Art);
            l.Mitglieder.Add(new Mitglied { NutzerId = ich.Nutzer.Id, FirmaId = firma.Id, RolleId = start.Id });
            ich.Nutzer.Aktiv = firma.Art;
            melder.FahrerGeaendert(firma.Id);
            return l.Sitzungsnutzer(ich.Nutzer);
        });

        app.MapPost("api/applications/{id:int}/accept", (int id, Ich ich, Melder melder) =>
        {
            var bewerbung = Bewerbung(ich, id, eigene: false);
            bewerbung.Stand = ApplicationState.Accepted;
            melder.AnNutzer(bewerbung.NutzerId, "BewerbungEntschieden");
            melder.AnFirma(bewerbung.FirmaId, "ZaehlerGeaendert");
            return Eingegangen(ich);
        });

        app.MapPost("api/applications/{id:int}/reject", (int id, Ich ich, Melder melder) =>
        {
            var bewerbung = Bewerbung(ich, id, eigene: false);
            ich.Lager.Bewerbungen.Remove(bewerbung);
            melder.AnNutzer(bewerbung.NutzerId, "BewerbungEntschieden");
            melder.AnFirma(bewerbung.FirmaId, "ZaehlerGeaendert");
            return Eingegangen(ich);
        });
    }

    public static CompanySummary Zusammenfassung(Lager l, Firma f) => new(f.Id, f.Name, f.Tag, f.Beschreibung,
        l.Mitglieder.Count(m => m.FirmaId == f.Id), f.NimmtBewerbungen, f.LogoUrl, f.Art);

    /// <summary>Eine eigene Bewerbung oder eine an die eigene Firma; sonst 404.</summary>
    private static Bewerbung Bewerbung(Ich ich, int id, bool eigene) =>
        ich.Lager.Bewerbungen.FirstOrDefault(b => b.Id == id
            && (eigene ? b.NutzerId == ich.Nutzer.Id : b.FirmaId == ich.FirmaId)) ?? throw Fehler.NichtDa();

    private static MyApplication[] Eigene(Ich ich) => ich.Lager.Bewerbungen.Where(b => b.NutzerId == ich.Nutzer.Id)
        .Select(b => new MyApplication(b.Id, b.FirmaId, ich.Lager.FirmaMit(b.FirmaId).Name, b.Nachricht, b.Stand, b.Am))
        .ToArray();

    private static IncomingApplication[] Eingegangen(Ich ich)
    {
        var firma = ich.MeineFirma;
        return ich.Lager.Bewerbungen.Where(b => b.FirmaId == firma.Id).Select(b =>
        {
            var bewerber = ich.Lager.NutzerMit(b.NutzerId);
            return new IncomingApplication(b.Id, b.NutzerId, bewerber.Name, bewerber.AvatarUrl, b.Nachricht, b.Stand, b.Am)
                { Bewertung = Auftraege.Bewertung(ich.Lager, b.NutzerId) };
        }).ToArray();
    }
}
