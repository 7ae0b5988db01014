/*
 * Runs a cancellable sign-in: SignInCommand captures a form through SteamLoginFlow and posts it to
 * ApiClient. It then saves the returned session to SessionStore and hands it to ApiClient and
 * SessionState. IsBusy gates both commands so that only one of sign-in and cancel is enabled at a
 * time. _running holds the token source that Cancel trips.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Auth;
using MibeNix.Services;

namespace MibeNix.Anmeldung;

public sealed partial class LoginViewModel : ObservableObject
{
    private readonly ApiClient _api;
    private readonly SteamLoginFlow _steamLogin;
    private readonly SessionStore _sessionStore;
    private readonly SessionState _sessionState;
    /// <summary>
    /// Set only while SignInAsync runs and cleared in its finally block.
    /// </summary>
    private CancellationTokenSource? _running;

    /// <summary>
    /// Each change re-evaluates CanExecute on both commands, so SignIn is disabled and Cancel
    /// enabled while a run is in progress.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SignInCommand), nameof(CancelCommand))]
    private bool _isBusy;

    [ObservableProperty]
    private string _statusText;

    [ObservableProperty]
    private string _errorText;

    public LoginViewModel(ApiClient api, SteamLoginFlow steamLogin, SessionStore sessionStore, SessionState sessionState)
    {
        _api = api;
        _steamLogin = steamLogin;
        _sessionStore = sessionStore;
        _sessionState = sessionState;
        _statusText = "";
        _errorText = "";
    }

    [RelayCommand(CanExecute = nameof(CanSignIn))]
    private async Task SignInAsync()
    {
        // Cancels any leftover source before replacing it, although CanSignIn normally prevents a
        // second run from starting.
        _running?.Cancel();
        _running = new CancellationTokenSource();
        IsBusy = true;
        ErrorText = "";
        StatusText = "Bestätige die Anmeldung im Browser.";
        try
        {
            Dictionary<string, string>? form = await _steamLogin.CaptureAsync(_running.Token);
            // A null form is reported with the same message as a cancellation.
            if (form == null)
            {
                ErrorText = "Die Anmeldung wurde abgebrochen.";
                return;
            }
            StatusText = "Prüfe die Anmeldung…";
            LoginResponse response = await _api.SteamLoginAsync(form, _running.Token);
            StoredSession session = new StoredSession(response.UserId, response.SessionKey);
            // The session is persisted first and then applied; an exception in any of these steps
            // falls to the generic handler below.
            _sessionStore.Save(session);
            _api.UseSession(session);
            _sessionState.MerkeSchluessel(session);
            _sessionState.Set(response.User);
        }
        catch (OperationCanceledException)
        {
            ErrorText = "Die Anmeldung wurde abgebrochen.";
        }
        catch (ApiException ex)
        {
            // The "unauthorized" code gets a retry hint, while other API errors show their own
            // message.
            ErrorText = ex.Code == "unauthorized" ? "Steam hat die Anmeldung nicht bestätigt. Bitte versuche es erneut." : ex.Message;
        }
        catch (Exception ex)
        {
            ErrorText = "Unerwarteter Fehler: " + ex.Message;
        }
        finally
        {
            // Disposing and nulling the source here makes a later Cancel a no-op.
            _running?.Dispose();
            _running = null;
            IsBusy = false;
            StatusText = "";
        }
    }

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void Cancel()
    {
        _running?.Cancel();
    }

    private bool CanSignIn()
    {
        return !IsBusy;
    }

    private bool CanCancel()
    {
        return IsBusy;
    }
}
