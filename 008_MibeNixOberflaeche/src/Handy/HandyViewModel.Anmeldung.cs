using MibeNix.Services;

namespace MibeNix.Oberflaeche.Handy;

public sealed partial class HandyViewModel
{
    /// <summary>
    /// Nach jeder Anmeldung: gekauft oder in den 7 Probetagen, sonst bleibt das Handy gesperrt;
    /// frei geht es zur Hauptansicht mit Firma, Live-Verbindung und dem offenen Reiter.
    /// </summary>
    private async Task NachAnmeldungAsync()
    {
        var stand = await _api.HandystandAsync();
        ProbeGenutzt = stand.ProbeBisAm != null;
        if (!stand.Gekauft && !(stand.ProbeBisAm > DateTime.UtcNow))
        {
            Zustand = Handyzustand.NichtFrei;
            return;
        }
        Fehler = "";
        Zustand = Handyzustand.Angemeldet;
        MeldeFirma();
        await BaueFirmenteileAsync();
        _fahrtdienst.StarteAsync();
        LadeAppleStandAsync();
        MeldeGeraetAsync();
        await LadeReiterAsync(Reiter);
    }

    /// <summary>Ein Kauf aus dem App Store, der nach dem Start eintrifft oder noch offen war.</summary>
    private async Task MeldeAppleKaufAsync(string signiert)
    {
        try { await UebernimmAppleKaufAsync(signiert); }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
        {
            Fehler = Uebersetzung.Text("Keine Verbindung zum Server. Dein Kauf ist nicht verloren, er wird beim nächsten Start nachgemeldet.");
        }
    }
}
