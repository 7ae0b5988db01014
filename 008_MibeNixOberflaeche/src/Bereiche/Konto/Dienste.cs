/*
 * Registers the account area in the container. The sign-in, onboarding and company-choice view
 * models are registered as pages under their Zugang keys, and the latter two get InitializeAsync
 * as a callback. The admin panel and three dialogs are registered as window kinds whose factories
 * receive the provider and a payload object. Dialogs open through ZeigeAlsDialog. The admin panel
 * is kept as a single window in a static field, and it is handed to the shared MacAdminoberflaeche
 * through its Fenster property.
 */
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Oberflaeche.Bereiche.Konto.Admin;
using MibeNix.Oberflaeche.Views;

namespace MibeNix.Oberflaeche.Bereiche.Konto
{
    /// <summary>Meldet die Seiten der Anmeldung und die Fenster in der IServiceCollection an.</summary>
    public static class Dienste
    {
        public static void Melde(IServiceCollection dienste)
        {
            // Die Anmeldung ist der Einstieg: sie trägt sich unmittelbar.
            dienste.AddSingleton<AnmeldungViewModel>();
            dienste.MeldeSeite<AnmeldungViewModel>(Zugang.Anmeldung);

            dienste.AddTransient<global::MibeNix.Anmeldung.OnboardingViewModel>();
            dienste.MeldeSeite<global::MibeNix.Anmeldung.OnboardingViewModel>(
                Zugang.Einrichtung,
                seite => seite.InitializeAsync());

            dienste.AddTransient<global::MibeNix.Anmeldung.CompanyGateViewModel>();
            dienste.MeldeSeite<global::MibeNix.Anmeldung.CompanyGateViewModel>(
                Zugang.Speditionswahl,
                seite => seite.InitializeAsync());

            dienste.AddSingleton<MacAdminoberflaeche>();
            // The interface resolves to the same singleton, so callers of IAdminoberflaeche see
            // the Fenster that ZeigeAdminpanel sets.
            dienste.AddSingleton<global::MibeNix.ViewModels.IAdminoberflaeche>(
                anbieter => anbieter.GetRequiredService<MacAdminoberflaeche>());
            dienste.AddTransient<global::MibeNix.ViewModels.AdminpanelViewModel>();
            dienste.MeldeFenster(
                Fensterart.Adminpanel,
                (anbieter, _) => ZeigeAdminpanel(anbieter));

            // Eine Umfrage lässt sich mitten in der Arbeit ausfüllen; die Spedition wartet inzwischen.
            // Darum ist sie ein Fenster, keine Seite.
            dienste.MeldeFenster(
                Fensterart.Umfrage,
                (anbieter, inhalt) => ZeigeAlsDialog(new Umfragefenster(
                    new global::MibeNix.ViewModels.UmfragefensterViewModel(
                        anbieter.GetRequiredService<global::MibeNix.Services.ApiClient>(),
                        (global::MibeNix.Contracts.Companies.Umfrage)inhalt))));

            // Eine Ankündigung wird nur vorgestellt — wie eine Umfrage, nur ohne Antwort.
            dienste.MeldeFenster(
                Fensterart.Ankuendigung,
                (_, inhalt) => ZeigeAlsDialog(new Ankuendigungsfenster(
                    (global::MibeNix.Contracts.Companies.Ankuendigung)inhalt)));

            // The payload here is the view model itself. As with the other dialogs, a payload of
            // another type fails the cast with InvalidCastException.
            dienste.MeldeFenster(
                Fensterart.Speditionsxp,
                (_, inhalt) => ZeigeAlsDialog(new Speditionsxpfenster(
                    (global::MibeNix.Spedition.SpeditionsxpfensterViewModel)inhalt)));

        }

        /// <summary>
        /// With a visible main window, the returned task completes only when the dialog is closed;
        /// otherwise it completes as soon as the window is shown.
        /// </summary>
        private static async Task ZeigeAlsDialog(Avalonia.Controls.Window fenster)
        {
            // Ist das Hauptfenster nicht zu sehen, wird das Fenster nur gezeigt.
            if (Avalonia.Application.Current?.ApplicationLifetime
                    is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime laufzeit
                && laufzeit.MainWindow is { IsVisible: true } besitzer)
                await fenster.ShowDialog(besitzer);
            else
                fenster.Show();
        }

        /// <summary>
        /// The open admin panel or null; being static, it keeps at most one panel across all calls.
        /// </summary>
        private static AdminpanelFenster? _adminpanel;

        private static Task ZeigeAdminpanel(IServiceProvider anbieter)
        {
            // A repeated request only brings the open window to the front and resolves no new view
            // model.
            if (_adminpanel is { } offenes)
            {
                offenes.Activate();
                return Task.CompletedTask;
            }

            var oberflaeche = anbieter.GetRequiredService<MacAdminoberflaeche>();
            var fenster = new AdminpanelFenster(
                anbieter.GetRequiredService<global::MibeNix.ViewModels.AdminpanelViewModel>());
            oberflaeche.Fenster = fenster;
            // Closing clears the static field so the next request builds a new window. Fenster is
            // reset only if it still points to this window, so a window assigned later keeps its
            // place.
            fenster.Closed += (_, _) =>
            {
                _adminpanel = null;
                if (ReferenceEquals(oberflaeche.Fenster, fenster))
                    oberflaeche.Fenster = null;
            };
            _adminpanel = fenster;

            if (Avalonia.Application.Current?.ApplicationLifetime
                is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime laufzeit
                && laufzeit.MainWindow is { } besitzer)
            {
                // Schließt die Hauptseite sich, nimmt sie das Fenster darüber mit.
                besitzer.Closed += (_, _) => fenster.Close();
                // Shown with an owner but not modal, so the panel stays above the main window
                // while the returned task is already complete.
                fenster.Show(besitzer);
            }
            else
            {
                fenster.Show();
            }
            return Task.CompletedTask;
        }
    }
}
