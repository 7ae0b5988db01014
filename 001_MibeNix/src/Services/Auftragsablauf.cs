/*
 * Wires the job watcher, telemetry, trip service and stage watcher to the stage and the message
 * service, so each watcher event becomes a notice, a spoken line and a stage call. Telemetry
 * changes feed both the watcher and a pickup tracker. Confirmations made in the stage's dialogs
 * are passed back to the watcher as callbacks. At delivery it loads the server's job row, or
 * builds a draft from the preview, decides whether a damage report is required, and after
 * confirmation writes the delivery record in the background. All subscriptions are made in the
 * constructor, which ends by asking the watcher for the running job.
 */
using MibeNix.Ansage;
using MibeNix.Auftragswache;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Diagnose;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

/// <summary>
/// Der ganze Auftragsablauf an einer Stelle. Vorher lebte die Verdrahtung in der
/// Oberfläche, jetzt ist es Anwendungslogik, die auch der Musiksender fährt: die
/// Telemetrie speist die Wache, die Wache ruft die Stellen auf.
/// </summary>
public sealed class Auftragsablauf
{
    private readonly Auftragswaechter _waechter;
    private readonly Meldungsdienst _meldungen;
    private readonly IAuftragsbuehne _buehne;
    private readonly ApiClient _api;
    private readonly Fehlermelder _melder;
    private readonly SessionState _sitzung;

    public Auftragsablauf(Auftragswaechter waechter, TelemetrieDienst telemetrie, Meldungsdienst meldungen,
                          Fahrtdienst fahrtdienst, Fehlermelder melder, SessionState sitzung, ApiClient api,
                          Etappenwache etappenwache, IAuftragsbuehne buehne)
    {
        _waechter = waechter;
        _meldungen = meldungen;
        _buehne = buehne;
        _api = api;
        _melder = melder;
        _sitzung = sitzung;

        // The returned task is discarded, so a telemetry event never waits for the watcher to
        // finish processing the previous state.
        telemetrie.Geaendert += stand => _ = waechter.VerarbeiteAsync(stand);

        // Die Pickupspur nimmt Aufträge auf, die der Server beim Abfrgen anlegt, also
        // Spediteure, die den Jobmarkt ins Universalspiel spiegeln.
        var pickups = new Pickupspur(melder);
        pickups.NeuerAuftrag += () => _meldungen.Info(Pickupregeln.Hinweis);
        telemetrie.Geaendert += pickups.Beobachte;

        // Started without awaiting, so construction goes on while the stage watcher loads.
        etappenwache.LadeAsync();

        // Any open query is closed before the acceptance dialog opens; accepting it calls
        // BestaetigeStartAsync on the watcher.
        waechter.BereitZumStarten += stand =>
        {
            _buehne.SchliesseAbfrage();
            _buehne.ZeigeAnnahme(stand, Fahrername(), () => _ = waechter.BestaetigeStartAsync());
        };
        waechter.BereitschaftWeg += _buehne.SchliesseAbfrage;
        waechter.Angelegt += auftrag =>
        {
            _buehne.SchliesseAbfrage();
            _meldungen.Erfolg(Uebersetzung.Text("Auftrag läuft: {0} nach {1}", auftrag.Fracht, Stadtanzeige.Name(auftrag.NachStadt)));
            _buehne.Sag("Auftrag wurde erfolgreich gestartet.");
            _buehne.Gestartet();
        };
        waechter.Fortgesetzt += auftrag =>
        {
            _buehne.SchliesseAbfrage();
            _buehne.Sag("Der Auftrag wurde fortgesetzt.");
            _buehne.Fortgesetzt(auftrag.Fracht, Strecke(auftrag));
        };
        // The delivery dialog needs server data first, so it is built asynchronously in
        // ZeigeAblieferungAsync.
        waechter.BereitZumAusliefern += vorschau => _ = ZeigeAblieferungAsync(vorschau);
        waechter.Abgeliefert += (protokoll, bestaetigung) =>
        {
            _meldungen.Erfolg("Auftrag wurde erfolgreich abgeliefert.");
            _buehne.Sag("Auftrag wurde erfolgreich abgeliefert.");
            _buehne.Abgeliefert();
            // Der Zug geht über mehrere Städte, jeder Nachlauf bekommt seine eigene.
            etappenwache.LadeAsync();
            // The record is written only when the watcher supplies a protocol; its JobId
            // identifies the job on the server.
            if (protokoll is not null) _ = SchreibeProtokollAsync(protokoll.JobId, bestaetigung);
        };
        waechter.Abgebrochen += () =>
        {
            _meldungen.Info("Auftrag abgebrochen.");
            _buehne.Sag("Auftrag abgebrochen.");
            _buehne.Abgebrochen();
        };
        // Der Auftrag war pausiert, als die App zu war, und sie hat ihn nicht mehr
        // fortgesetzt. Das Universalspiel wertet das nicht, der Auftrag zählt also
        // nicht und keine Ziffer darf in der Buchhaltung landen. Die App hat das nur
        // noch nicht erledigen können, weil nichts lief, wenn er endete.
        waechter.OhneAppAbgeliefert += () =>
        {
            var grund = Uebersetzung.Text("Der Auftrag war pausiert, weil die App zu war. Du hast ihn ohne App zu Ende gefahren, deshalb zählt er nicht und wurde abgebrochen.");
            _meldungen.Info(grund);
            _buehne.Fehler(grund);
        };
        waechter.Pausiert += () =>
        {
            _buehne.Sag("Der Auftrag wurde pausiert.");
            _buehne.Pausiert();
        };
        waechter.Haengt += grund =>
        {
            _meldungen.Info(Uebersetzung.Text("Auftrag wird nicht eingetragen: {0}", grund));
            _buehne.Fehler(grund);
            _buehne.Sag(grund);
        };
        waechter.StartGesperrt += grund =>
        {
            _meldungen.Info(Uebersetzung.Text("Auftrag wird nicht eingetragen: {0}", grund));
            _buehne.Sperrmeldung(Uebersetzung.Text("Auftrag nicht eingetragen"), grund);
            _buehne.Sag(grund);
        };
        waechter.StartFrei += _buehne.SperrmeldungWeg;
        etappenwache.Gesperrt += grund =>
        {
            _meldungen.Info(Uebersetzung.Text("Etappe wird nicht eingetragen: {0}", grund));
            _buehne.Sperrmeldung(Uebersetzung.Text("Etappe nicht eingetragen"), grund);
            _buehne.Sag(grund);
        };
        etappenwache.Frei += _buehne.SperrmeldungWeg;
        waechter.Schiefgelaufen += grund =>
        {
            _meldungen.Fehler(Ansagetexte.Fehler(grund));
            _buehne.Sag(Ansagetexte.Fehler(grund));
            _buehne.Fehler(grund);
        };
        waechter.Protokoll += melder.Melde;
        fahrtdienst.BewerbungEingegangen += (bewerber, nachricht) =>
        {
            // Only users with the FahrtVerwalten right get notice of an application; for everyone
            // else the event is ignored.
            if (!_sitzung.Darf(Recht.FahrtVerwalten)) return;
            _meldungen.Info(Uebersetzung.Text("Bewerbung von {0}", bewerber));
            _buehne.Sag("Neue Bewerbung eingegangen.");
            _buehne.Bewerbung(bewerber, nachricht);
        };
        // When the trip service reports a changed job, the watcher fetches the running job again
        // from the server.
        fahrtdienst.AuftragGeaendert += () => _ = waechter.HoleLaufendenAsync();

        // Initial fetch, so a job still open on the server is picked up when the app starts.
        _ = waechter.HoleLaufendenAsync();
    }

    private string Fahrername() => _sitzung.User?.DisplayName ?? Uebersetzung.Text("Fahrer");

    private async Task ZeigeAblieferungAsync(Ablieferungsvorschau vorschau)
    {
        // Stays false if the company lookup fails, so the dialog then opens without a required
        // damage report.
        var pflicht = false;
        try
        {
            var spedition = await _api.SpeditionAsync();
            pflicht = Speditionsregeln.SchadensberichtPflicht(spedition.SchadensberichtAb, vorschau.FrachtSchadenProzent, vorschau.AnhaengerSchadenProzent);
        }
        catch (Exception ex)
        {
            _melder.Melde(new Fehlermeldung("Ablieferungsprotokoll", "Schadensschwelle lesen", ex.Message));
        }

        // The server's row is preferred; it is null when no job is being led or loading failed,
        // and then a draft is built from the preview with the local time.
        var zeile = await LadeZeileAsync(_waechter.Gefuehrt) ?? Zettelentwurf.AusVorschau(vorschau, _waechter.Gefuehrt, Fahrername(), DateTime.Now);
        // Cargo damage is always overwritten with the preview's value, so the dialog shows the
        // damage measured now rather than what the server stored.
        _buehne.ZeigeAbgabe(zeile with { CargoDamagePercent = vorschau.FrachtSchadenProzent }, pflicht,
            bestaetigung => _ = _waechter.BestaetigeAblieferungAsync(bestaetigung));
    }

    /// <summary>Die Auftragszeile, einmal wie der Server sie sieht (Auftragszettel.md).</summary>
    private async Task<JobRow?> LadeZeileAsync(LaufenderAuftrag? laufend)
    {
        if (laufend is null) return null;
        try
        {
            return await _api.AuftragAsync(laufend.Id);
        }
        catch (Exception ex)
        {
            // The failure is reported with the job id and null is returned, which makes the caller
            // fall back to the draft.
            _melder.Melde(new Fehlermeldung("Auftragszettel", "Laden", ex.Message) { AuftragId = laufend.Id });
            return null;
        }
    }

    private async Task SchreibeProtokollAsync(int jobId, Ablieferbestaetigung bestaetigung)
    {
        try
        {
            await _api.AuftragProtokollAsync(jobId, bestaetigung);
        }
        catch (Exception ex)
        {
            // A failure is only reported; this method makes no second attempt.
            _melder.Melde(new Fehlermeldung("Ablieferungsprotokoll", "Schreiben", ex.Message) { AuftragId = jobId });
        }
    }

    /// <summary>
    /// If either city is empty only the destination is shown, e.g. "" and "B" give "B"; otherwise
    /// "A → B".
    /// </summary>
    private static string Strecke(LaufenderAuftrag auftrag) =>
        auftrag.VonStadt.Length == 0 || auftrag.NachStadt.Length == 0
            ? Stadtanzeige.Name(auftrag.NachStadt)
            : $"{Stadtanzeige.Name(auftrag.VonStadt)} → {Stadtanzeige.Name(auftrag.NachStadt)}";
}
