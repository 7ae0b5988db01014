using MibeNix.Auftragswache;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Dispo;
using MibeNix.Services;

namespace MibeNix.Dispo;

/// <summary>
/// Hilfen rund um die Bustouren, die für den Fahrer geplant sind.
/// </summary>
public static class Bustouren
{
    /// <summary>
    /// Die nächste offene Tour des angemeldeten Fahrers, oder nichts.
    /// </summary>
    /// <remarks>
    /// Wer umschalten darf, fragt die Linien über die Busfirma ab, sonst über den eigenen Zugang.
    /// </remarks>
    public static async Task<Buslinienplan?> NaechsteAsync(ApiClient api, SessionState sitzung)
    {
        // Without a user, or with neither membership nor the right to switch, no server call is
        // made.
        var nutzer = sitzung.User;
        // Einen Hinweis auf die eigene Strecke bekommt nur, wer im Busunternehmen geführt ist oder umschalten darf.
        if (nutzer is null || !(nutzer.ImBusunternehmen || nutzer.KannUmschalten))
        {
            return null;
        }

        // Switchers query through the bus company's access; others use their own client.
        var bus = nutzer.KannUmschalten
            ? api.Fuer(Firmenart.Bus)
            : api;
        // ApiException is not caught here and reaches the caller.
        var touren = await bus.BuslinienAsync();
        // Die früheste offene Strecke des eigenen Namens kommt zuerst.
        return touren
            .Where(linie => linie.FahrerId == nutzer.Id && linie.Status == Buslinienstatus.Offen)
            .OrderBy(linie => linie.Bis)
            .FirstOrDefault();
    }
}
