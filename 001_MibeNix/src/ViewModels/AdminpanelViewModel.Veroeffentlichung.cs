/*
 * Publishes announcements for the admin panel. The relay command checks the draft form, then
 * either saves changes to the announcement being edited or creates a new one through the API.
 * After that it clears the form, closes the archive view, sets a success message and reloads the
 * list. The small helpers forward the role, message and error to the shared properties. Both
 * property-changed handlers re-raise the change notice for Auffaelligansichten, and BaueNavigruppe
 * builds one navigation group.
 */
#nullable enable

using System;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    private Systemrolle LiesRolle() => Rolle;
    private void SetzeMeldung(string? text) => Meldung = text;
    private void SetzeFehler(string? text) => Fehler = text;

    private Systemrolle LiesRolleFuerNavigation() => Rolle;
    private void SetzeNavigationsmeldung(string? text) => Meldung = text;
    private void SetzeNavigationsfehler(string? text) => Fehler = text;

    private void BeitragGeaendert(object? sender, PropertyChangedEventArgs e)
        => OnPropertyChanged(nameof(Auffaelligansichten));

    private void AuffaelligansichtGeaendert(object? sender, PropertyChangedEventArgs e)
        => OnPropertyChanged(nameof(Auffaelligansichten));

    /// <summary>
    /// Keeps only the entries of the given group that have Darf set, and sorts them by the numeric
    /// value of their Bereich.
    /// </summary>
    private Navigruppe BaueNavigruppe(AdminNavGruppe gruppe)
        => new()
        {
            Name = Gruppenname(gruppe),
            Eintraege = Eintraege.Where(eintrag => eintrag.Info.Gruppe == gruppe && eintrag.Darf)
                                 .OrderBy(eintrag => (int)eintrag.Bereich)
                                 .ToList(),
        };

    /// <summary>
    /// Speichert die Ankündigung im Formular: eine bestehende wird geändert, sonst wird eine neue angelegt.
    /// Danach wird das Formular geleert und die Liste neu geladen.
    /// </summary>
    [RelayCommand]
    private async Task VeroeffentlicheAnkuendigungAsync()
    {
        // Returns without touching Meldung or Fehler, so messages from earlier actions stay
        // visible.
        if (!DarfAnkuendigen)
            return;

        // Both texts are cleared before the check, so an old error or success message does not
        // stay next to a new result.
        Fehler = "";
        Meldung = "";
        // A null result means the draft is valid; otherwise it is the error text to show. The
        // parsed start and end times come back through ab and bis.
        var pruefung = PruefeAnkuendigungsentwurf(out var ab, out var bis);
        if (pruefung != null)
        {
            Fehler = pruefung;
            return;
        }

        // If the announcement is for a Spedition but none is chosen, companyId stays null.
        int? companyId = IstAnkuendigungFuerSpedition ? GewaehlteSpedition?.Id : null;
        // The comparison is exact and case-sensitive.
        bool nurOpenBeta = Ankuendigungsempfaengerart == "beta";
        int empfaengerzahl = Ankuendigungsempfaengerzahl;

        try
        {
            string meldung;
            var inBearbeitung = AnkuendigungInBearbeitung;
            if (inBearbeitung != null)
            {
                // Start and end are converted to UTC before sending; a missing value stays null.
                await _api.AnkuendigungBearbeitenAsync(
                    inBearbeitung.Id,
                    new Ankuendigungsaenderung(
                        NeueAnkuendigungTitel.Trim(),
                        NeueAnkuendigungText.Trim(),
                        NeueAnkuendigungStufe,
                        ab?.ToUniversalTime(),
                        bis?.ToUniversalTime(),
                        companyId,
                        true)
                    {
                        NurOpenBeta = nurOpenBeta,
                    });
                // Clearing the edit state means the next save creates a new announcement.
                AnkuendigungInBearbeitung = null;
                meldung = "Gespeichert. Die App zeigt die Änderung sofort.";
            }
            else
            {
                await _api.AnkuendigungErstellenAsync(
                    new Ankuendigungswunsch(
                        NeueAnkuendigungTitel.Trim(),
                        NeueAnkuendigungText.Trim(),
                        NeueAnkuendigungStufe,
                        bis?.ToUniversalTime())
                    {
                        Ab = ab?.ToUniversalTime(),
                        CompanyId = companyId,
                        NurOpenBeta = nurOpenBeta,
                    });
                // The check uses the local start time before UTC conversion. For example, a start
                // one hour from now gives "Erscheint am …"; no start time, or one in the past,
                // gives the recipient count.
                meldung = ab is { } start && start > DateTime.Now
                    ? $"Angelegt. Erscheint am {start:dd.MM. HH:mm}."
                    : $"Rausgeschickt an {empfaengerzahl} Fahrer.";
            }

            LeereAnkuendigungsformular();
            AnkuendigungsarchivOffen = false;
            // The message is set before the reload, so it is already visible while the list loads.
            Meldung = meldung;
            await LadeAnkuendigungenAsync();
        }
        catch (ApiException ex)
        {
            // Only ApiException is caught here. The form is then left as it was, so the user can
            // try again.
            Fehler = ex.Message;
        }
    }
}
