// Stand-in for the program's web service: api/zugang, api/geraet, api/update/latest, api/zaehler, api/funktionen.
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Zugang;

namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Registers stub routes that work on the caller's company and account in the Lager: a new API key
/// replaces any old one, its status shows only the key's last four characters, and the counter
/// counts finished, unsettled trips and pending applications.
/// </summary>
public static class Konto
{
    public static void Melde(WebApplication app)
    {
        app.MapGet("api/zugang", (Ich ich) => Stand(ich.MeineFirma.Zugang));

        app.MapPost("api/zugang", (Zugangswunsch wunsch, Ich ich) =>
        {
            // Ein Paket, das Apipaketregeln nicht kennt, gibt keinen Schlüssel.
            if (!Apipaketregeln.Gueltig(wunsch.Paket)) throw Fehler.Ungueltig("paket_ungueltig");
            var zugang = ich.MeineFirma.Zugang = new Zugang { Paket = wunsch.Paket, Schluessel = "mnx_" + Lager.Zufall(24) };
            return new Zugangsschluessel(zugang.Schluessel, Stand(zugang));
        });

        app.MapDelete("api/zugang", (Ich ich) =>
        {
            ich.MeineFirma.Zugang = null;
            return Results.NoContent();
        });

        app.MapPost("api/geraet", (Geraetemeldung meldung, Ich ich) =>
        {
            ich.Nutzer.Geraet = meldung.Kennung;
            var akte = ich.Lager.Akte(ich.Nutzer.Id);
            akte.Setze(new { geraetZuerst = (DateTime?)akte["geraetZuerst"] ?? DateTime.UtcNow, geraetZuletzt = DateTime.UtcNow });
            // Mehrere Konten auf einem Gerät zählen in die Bot-Note des Kontos.
            Auffaelliges.Kontonote(ich.Lager, ich.Nutzer);
            return Results.NoContent();
        });

        app.MapGet("api/update/latest", (bool? beta, Lager l) =>
            Rahmen.Optional(beta == true ? l.Vorabupdate ?? l.Update : l.Update));

        // Aufträge: geschaffte, noch nicht abgerechnete Fahrten der Firma (Sammlung "fahrten").
        app.MapGet("api/zaehler", (Ich ich) => ich.FirmaId is not { } firma
            ? Nachrichtenstand.Leer
            : new Nachrichtenstand(
                ich.Lager.Liste<JobRow>("fahrten", firma).Count(f => f.Status == JobStatus.Abgeschlossen && !f.IsSettled),
                ich.Lager.Bewerbungen.Count(b => b.FirmaId == firma && b.Stand == ApplicationState.Pending)));

        app.MapGet("api/funktionen", (Ich ich) => ich.Lager.Funktionen);
    }

    private static Zugangsstand Stand(Zugang? zugang) => zugang is null
        ? new Zugangsstand(false, 0, "", null, null)
        : new Zugangsstand(true, zugang.Paket, zugang.Schluessel[^4..], zugang.ErstelltAm, zugang.ZuletztBenutztAm);

    private sealed record Geraetemeldung(string Kennung);
}
