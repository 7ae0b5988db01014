/*
 * Collects a display name and language for a signed-in user, and submits them only once the terms
 * are accepted. InitializeAsync prefills the name from the session, then loads the terms version,
 * name length limits and language codes from the API; on an ApiException it shows the message and
 * keeps the defaults. The continue command sends the trimmed name, the chosen language and the
 * terms version, and stores the returned result in the session. Changes to the name, the terms
 * checkbox or the busy flag make the command re-check whether it can run.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Auth;
using MibeNix.Services;

namespace MibeNix.Anmeldung;

/// <summary>Display name and preferred language, gated by the terms of use.</summary>
public sealed partial class OnboardingViewModel : ObservableObject
{
    private readonly ApiClient _api;
    private readonly SessionState _sessionState;

    public ObservableCollection<LanguageChoice> Languages { get; } = [];

    [ObservableProperty][NotifyCanExecuteChangedFor(nameof(ContinueCommand))]
    private string _displayName = "";
    [ObservableProperty][NotifyCanExecuteChangedFor(nameof(ContinueCommand))]
    private bool _termsAccepted;
    [ObservableProperty][NotifyCanExecuteChangedFor(nameof(ContinueCommand))]
    private bool _isBusy;
    [ObservableProperty] private LanguageChoice? _selectedLanguage;
    [ObservableProperty] private string _errorText = "";
    /// <summary>
    /// These defaults of 3 to 32 apply until the config loads or if loading fails; for example, "
    /// Al  " trims to 2 characters and is rejected.
    /// </summary>
    [ObservableProperty] private int _minNameLength = 3;
    [ObservableProperty] private int _maxNameLength = 32;

    /// <summary>
    /// Set only from the loaded config and sent back with the onboarding request.
    /// </summary>
    private string _termsVersion = "";

    public OnboardingViewModel(ApiClient api, SessionState sessionState)
    {
        _api = api;
        _sessionState = sessionState;
    }

    /// <summary>Loads the terms/validation config and prefills the name from the sign-in.</summary>
    public async Task InitializeAsync()
    {
        DisplayName = _sessionState.User?.DisplayName ?? "";
        try
        {
            var config = await _api.GetAuthConfigAsync();
            _termsVersion = config.TermsVersion;
            MinNameLength = config.DisplayNameMinLength;
            MaxNameLength = config.DisplayNameMaxLength;
            Languages.Clear();
            foreach (var code in config.Languages)
                Languages.Add(new LanguageChoice(code, LabelFor(code)));
        }
        catch (ApiException apiException)
        {
            ErrorText = apiException.Message;
        }
        // Runs even after a failed load; it falls back to the first listed language, or to null
        // when no languages were loaded.
        SelectedLanguage = Languages.FirstOrDefault(l => l.Code == _sessionState.User?.Language)
            ?? Languages.FirstOrDefault();
    }

    [RelayCommand(CanExecute = nameof(CanContinue))]
    private async Task ContinueAsync()
    {
        IsBusy = true;
        ErrorText = "";
        try
        {
            // When no language is selected, "de" is sent.
            var completed = await _api.CompleteOnboardingAsync(new OnboardingRequest(
                DisplayName.Trim(),
                SelectedLanguage?.Code ?? "de",
                _termsVersion));
            _sessionState.Set(completed);
        }
        catch (ApiException apiException)
        {
            ErrorText = apiException.Message;
        }
        catch (Exception exc)
        {
            ErrorText = $"Unerwarteter Fehler: {exc.Message}";
        }
        finally
        {
            // Clearing the busy flag in finally lets the command become available again after an
            // error.
            IsBusy = false;
        }
    }

    private bool CanContinue() =>
        !IsBusy && TermsAccepted
        && DisplayName.Trim().Length >= MinNameLength
        && DisplayName.Trim().Length <= MaxNameLength;

    private static string LabelFor(string code) => code switch
    {
        "de" => "Deutsch",
        "en" => "English",
        _ => code
    };
}

public sealed record LanguageChoice(string Code, string Label);
