/*
 * Reads the JSON body of an HTTP response and returns its "error" and "message" strings, with
 * "unknown" standing in for a missing error.
 */
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace MibeNix.Services
{
    public sealed partial class ApiClient
    {
        private static async Task<(string Fehler, string Meldung)> LeseFehlerAsync(HttpResponseMessage response, CancellationToken ct)
        {
            // Any exception lands in the catch and yields ("unknown", null): a body that is not
            // JSON, a non-string property or a cancelled read.
            try
            {
                using JsonDocument jsonDocument = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct), default(JsonDocumentOptions));
                JsonElement rootElement = jsonDocument.RootElement;
                JsonElement fehlerElement;
                string fehler = ((rootElement.TryGetProperty("error", out fehlerElement)) ? fehlerElement.GetString() : null);
                JsonElement meldungElement;
                string meldung = (rootElement.TryGetProperty("message", out meldungElement) ? meldungElement.GetString() : null);
                // A missing or JSON-null "error" becomes "unknown", while Meldung stays null in
                // those cases.
                fehler = fehler ?? "unknown";
                return (Fehler: fehler, Meldung: meldung);
            }
            catch
            {
                return (Fehler: "unknown", Meldung: null);
            }
        }
    }
}
