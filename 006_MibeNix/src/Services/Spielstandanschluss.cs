using MibeNix.Contracts.Dispo;
using MibeNix.Fahrt;
using MibeNix.Services;

namespace MibeNix.Services;

/// Der Schritt "Fahrt ins Spiel legen": holt die Fahrten vom Server und schreibt sie in den Spielstand.
public sealed class Spielstandanschluss : ISpielstandleger
{
    private readonly ApiClient _api;
    private readonly Spielstandleger _leger;
    private readonly Lageleser _lage;

    public Spielstandanschluss(ApiClient api, Spielstandleger leger, Lageleser lage)
    {
        _api = api;
        _leger = leger;
        _lage = lage;
    }

    /// Legt die Fahrt zur Etappe sofort ins Spiel.
    public async Task<string?> LegeSofortAsync(int etappeId, bool eigenerAnhaenger)
    {
        Spielstandpaket paket;
        // Server- und Verbindungsfehler werden hier abgefangen und als Text für den Nutzer
        // zurückgegeben, nicht weitergeworfen.
        try { paket = await _api.MeinSpielstandAsync(); }
        catch (ApiException) { return "Der Server konnte die Fahrt nicht vorbereiten. Versuch es gleich noch einmal."; }
        catch (HttpRequestException) { return "Keine Verbindung zum Server. Versuch es gleich noch einmal."; }

        // Falls keine Fahrt zur Etappe passt, kommt die Fehlermeldung.
        var auftrag = paket.Fahrten.FirstOrDefault(fahrt => fahrt.EtappeId == etappeId);
        if (auftrag == null)
        {
            return "Diese Fahrt kennt die App im Spiel nicht, sag dem Disponenten Bescheid.";
        }

        // Der Aufbau aus dem Lageleser wird nur mitgegeben, wenn der eigene Anhänger genutzt wird;
        // sonst geht ein leerer Text an Frachtleger.Lege.
        var aufbau = eigenerAnhaenger ? _lage.Aufbau : "";
        // Das Schreiben in den Spielstand läuft auf einem Hintergrund-Thread, damit die Oberfläche
        // nicht blockiert.
        var ergebnis = await Task.Run(() => Frachtleger.Lege(auftrag, eigenerAnhaenger, aufbau));
        return ergebnis.Text;
    }

    /// Listet die Spielstände aller Profile zur Auswahl.
    public async Task<IReadOnlyList<Spielstandwahl>> SpielstaendeAsync(bool ats)
    {
        var staende = await Task.Run(() => _leger.Staende(ats));
        return staende
            .Select(eintrag => new Spielstandwahl(
                eintrag.Item1.Name,
                eintrag.Item2.Name,
                eintrag.Item2.Pfad,
                eintrag.Item2.Geschrieben,
                eintrag.Item2.Titel,
                eintrag.Item3))
            .ToList();
    }

    /// Legt die Fahrt zur Etappe in den gewählten Spielstand.
    public async Task<string?> LegeEigenAsync(Spielstandwahl stand, int etappeId)
    {
        Spielstandpaket paket;
        try { paket = await _api.MeinSpielstandAsync(); }
        catch (ApiException) { return "Der Server konnte die Fahrt nicht vorbereiten. Versuch es gleich noch einmal."; }
        catch (HttpRequestException) { return "Keine Verbindung zum Server. Versuch es gleich noch einmal."; }

        // Gleiche Auswahl wie beim sofortigen Legen: passt keine Etappe, kommt die
        // Fehlermeldung.
        var auftrag = paket.Fahrten.FirstOrDefault(fahrt => fahrt.EtappeId == etappeId);
        if (auftrag == null)
        {
            return "Diese Fahrt kennt die App im Spiel nicht, sag dem Disponenten Bescheid.";
        }

        // Anders als beim sofortigen Legen schreibt hier der Spielstandleger in den gewählten
        // Pfad, ohne eigenen Anhänger und Aufbau.
        var ergebnis = await Task.Run(() => _leger.LegeEigen(auftrag, stand.Pfad, stand.IstSchnellspeicher));
        return ergebnis.Text;
    }

    /// Legt alle Fahrten in den gewählten Spielstand und meldet übersprungene.
    public async Task<string?> LegeAsync(Spielstandwahl stand)
    {
        Spielstandpaket paket;
        try { paket = await _api.MeinSpielstandAsync(); }
        catch (ApiException) { return "Der Server konnte die Fahrten nicht vorbereiten. Versuch es gleich noch einmal."; }
        catch (HttpRequestException) { return "Keine Verbindung zum Server. Versuch es gleich noch einmal."; }

        // Alle Fahrten des Pakets werden auf einmal gelegt; nur die vom Server gezählten
        // übersprungenen werden danach gemeldet.
        var ergebnis = await Task.Run(() => _leger.Lege(paket.Fahrten, stand.Pfad, stand.IstSchnellspeicher));
        if (paket.Uebersprungen == 0)
        {
            return ergebnis.Text;
        }

        // Bei einer übersprungenen Fahrt steht die Einzahl, sonst die Zahl, etwa "3 Fahrten kennt
        // die App ...".
        var hinweis = paket.Uebersprungen == 1
            ? "1 Fahrt kennt die App im Spiel nicht, sag dem Disponenten Bescheid."
            : $"{paket.Uebersprungen} Fahrten kennt die App im Spiel nicht, sag dem Disponenten Bescheid.";
        return ergebnis.Text + " " + hinweis;
    }
}
