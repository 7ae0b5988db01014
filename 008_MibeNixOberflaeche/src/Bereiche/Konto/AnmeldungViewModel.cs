/*
 * Runs the sign-in: AnmeldenAsync gets a proof from the Steam flow, trades it at the API for a
 * user id and session key, then saves the session, hands it to the API client and records key and
 * user in the shared session state. Beschaeftigt gates the two commands, so only one of them can
 * run at a time. Cancelling works through the token source in _laeuft, which both commands share.
 * Every failure ends up in Fehler, and the status text is cleared when the run ends.
 */
using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Services;
using MibeNix.Oberflaeche.Dienste;

namespace MibeNix.Oberflaeche.Bereiche.Konto
{
    /// <summary>Die Anmeldung: noch vor der Hülle und damit vor allem anderen.</summary>
    public sealed partial class AnmeldungViewModel : ObservableObject
    {
        private readonly ApiClient _api;
        private readonly SteamLoginFlow _steam;
        private readonly Sitzungsablage _ablage;
        private readonly SessionState _sitzung;
        /// <summary>
        /// Token source of the running sign-in, null when none runs; Abbrechen cancels it and the
        /// finally block disposes and clears it.
        /// </summary>
        private CancellationTokenSource? _laeuft;

        /// <summary>
        /// Changing Beschaeftigt re-checks CanExecute of both commands, so sign-in is disabled and
        /// cancel enabled for exactly as long as a run lasts.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(AnmeldenCommand))]
        [NotifyCanExecuteChangedFor(nameof(AbbrechenCommand))]
        private bool _beschaeftigt;

        [ObservableProperty]
        private string _status = "";

        [ObservableProperty]
        private string _fehler = "";

        public AnmeldungViewModel(
            ApiClient api,
            SteamLoginFlow steam,
            Sitzungsablage ablage,
            SessionState sitzung)
        { _api = api; _steam = steam; _ablage = ablage; _sitzung = sitzung; }

        [RelayCommand(CanExecute = nameof(KannAnmelden))]
        private async Task AnmeldenAsync()
        {
            _laeuft?.Cancel();
            _laeuft = new CancellationTokenSource();
            Beschaeftigt = true;
            Fehler = "";
            Status = Uebersetzung.Text("Bestätige die Anmeldung im Browser.");
            try
            {
                var nachweis = await _steam.CaptureAsync(_laeuft.Token);
                // A missing proof is reported like a cancellation, and nothing is stored or
                // applied.
                if (nachweis is null)
                {
                    Fehler = Uebersetzung.Text("Die Anmeldung wurde abgebrochen.");
                    return;
                }

                Status = Uebersetzung.Text("Prüfe die Anmeldung…");
                var antwort = await _api.SteamLoginAsync(nachweis, _laeuft.Token);
                var sitzung = new StoredSession(antwort.UserId, antwort.SessionKey);

                // These steps are reached only after the server has answered, so any exception
                // above leaves the stored session, the API client and the shared state untouched.
                _ablage.Speichere(sitzung);
                _api.UseSession(sitzung);
                _sitzung.MerkeSchluessel(sitzung);
                _sitzung.Set(antwort.User);
            }
            catch (OperationCanceledException)
            {
                Fehler = Uebersetzung.Text("Die Anmeldung wurde abgebrochen.");
            }
            catch (ApiException exz)
            {
                // The code "unauthorized" gets a translated retry hint; any other API error shows
                // its own message unchanged.
                Fehler = exz.Code == "unauthorized"
                    ? Uebersetzung.Text("Steam hat die Anmeldung nicht bestätigt. Bitte versuche es erneut.")
                    : exz.Message;
            }
            catch (HttpRequestException)
            {
                Fehler = Uebersetzung.Text("Der Server ist gerade nicht erreichbar. Prüfe deine Internetverbindung.");
            }
            finally
            {
                // Also runs after the early return for a missing proof, so the busy flag is always
                // reset and the cancel command is disabled again.
                _laeuft?.Dispose();
                _laeuft = null;
                Beschaeftigt = false;
                Status = "";
            }
        }

        [RelayCommand(CanExecute = nameof(KannAbbrechen))]
        private void Abbrechen() => _laeuft?.Cancel();

        private bool KannAnmelden() => !Beschaeftigt;
        private bool KannAbbrechen() => Beschaeftigt;
    }
}
