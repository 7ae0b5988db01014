/*
 * Builds the rows and actions of an admin control that assigns or clears the key a file requires.
 * Three static templates create display rows: a two-column label/value row styled from application
 * resources, and plain text blocks bound to Name or Anzeige. Setzen and Loeschen read the file
 * from Model, show a pending message, and call VersionsschluesselSetzenAsync on a worker thread,
 * where a null result means success. Text-box updates are posted to the UI thread, and every
 * status message goes through Melden, which forwards it to the model on the UI thread.
 */
using System;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;

using MibeNix.Oberflaeche.Dienste;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    /// Eine Zeile der Versionsverwaltung: benotigter Produktschluessel einer Datei.
    public partial class ProduktschluesselTeil : UserControl
    {
        /// Zeile mit gedaempfter Beschriftung links und umbrechendem Wert rechts.
        internal static readonly FuncDataTemplate<object> ZeilenVorlage = new FuncDataTemplate<object>((_, _) =>
        {
            Border rahmen = new Border
            {
                Padding = new Thickness(0, 6, 0, 6),
                BorderThickness = new Thickness(0, 0, 0, 1),
            };
            // The brush is looked up once, when the row is built, for the theme variant active at
            // that moment; if the key is not found, the border keeps its default brush.
            RessourceSetzen(rahmen, Border.BorderBrushProperty, "PsBrushBorder");

            Grid raster = new Grid();
            // The label column is fixed at 130 pixels and the value column takes the remaining
            // width, which gives the wrapping value text a bounded width to wrap within.
            raster.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(130, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
            };
            rahmen.Child = raster;

            TextBlock beschriftung = new TextBlock { FontSize = 13 };
            RessourceSetzen(beschriftung, TextBlock.FontFamilyProperty, "PsFont");
            RessourceSetzen(beschriftung, TextBlock.ForegroundProperty, "PsBrushTextMuted");
            // The binding resolves "Bezeichnung" by name against the row's data context at
            // runtime, so any item type with that property fits this template.
            beschriftung.Bind(TextBlock.TextProperty, new Binding("Bezeichnung"));
            raster.Children.Add(beschriftung);

            TextBlock wert = new TextBlock { FontSize = 13, TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(wert, 1);
            RessourceSetzen(wert, TextBlock.FontFamilyProperty, "PsFont");
            RessourceSetzen(wert, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            wert.Bind(TextBlock.TextProperty, new Binding("Wert"));
            raster.Children.Add(wert);

            return rahmen;
        });

        /// Einfacher Eintrag, der nur den Namen zeigt.
        internal static readonly FuncDataTemplate<object> NamenVorlage = new FuncDataTemplate<object>((_, _) =>
        {
            TextBlock text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding("Name"));
            return text;
        });

        /// Einfacher Eintrag, der nur die Anzeige zeigt.
        internal static readonly FuncDataTemplate<object> AnzeigeVorlage = new FuncDataTemplate<object>((_, _) =>
        {
            TextBlock text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding("Anzeige"));
            return text;
        });

        /// Markiert die Datei mit dem eingetragenen Schluessel als benoetigt.
        /// Der Schluesselname wird auf Grossbuchstaben getrimmt.
        private void Setzen(object? sender, RoutedEventArgs e)
        {
            if (this.Model == null)
            {
                return;
            }

            // The file and the raw text are read here, on the UI thread, because the worker task
            // below must not touch the text box.
            string datei = this.Model.Datei;
            string schluessel = this.Schluessel.Text ?? "";

            this.Melden("Wird gespeichert");

            _ = Task.Run(async () =>
            {
                // A null return means success; otherwise the returned string is shown as the
                // message.
                string? fehler = await this.Model.Api.VersionsschluesselSetzenAsync(datei, schluessel);

                if (fehler == null)
                {
                    // The raw text was sent, but the box then shows its trimmed upper-case form,
                    // so " ab12 " is displayed as "AB12".
                    Dispatcher.UIThread.Post(() => this.Schluessel.Text = schluessel.Trim().ToUpperInvariant());
                    // Melden may be called from this worker thread because it dispatches to the UI
                    // thread itself.
                    this.Melden("Schluessel zugewiesen");
                }
                else
                {
                    this.Melden(fehler);
                }
            });
        }

        /// Laesst die Datei ohne Schluessel fuer alle Nutzer (wieder) freigeben.
        private void Loeschen(object? sender, RoutedEventArgs e)
        {
            if (this.Model == null)
            {
                return;
            }

            string datei = this.Model.Datei;

            this.Melden("Wird gespeichert");

            _ = Task.Run(async () =>
            {
                // Sending an empty key through the same call clears the assignment.
                string? fehler = await this.Model.Api.VersionsschluesselSetzenAsync(datei, "");

                if (fehler == null)
                {
                    Dispatcher.UIThread.Post(() => this.Schluessel.Text = "");
                    this.Melden("Fuer alle freigeschaltet");
                }
                else
                {
                    this.Melden(fehler);
                }
            });
        }

        /// Zeigt eine Rueckmeldung kurz neben den Schaltflaechen.
        private void Melden(string hinweis)
        {
            // Without a model there is nowhere to show the message, so it is dropped.
            if (this.Model == null)
            {
                return;
            }

            Checkliste z = this.Model;

            // 1400 is passed to HinweisSetzen together with the text; the call is not awaited, so
            // callers do not wait for the message to appear.
            _ = Dispatcher.UIThread.InvokeAsync(() => z.HinweisSetzen(hinweis, 1400));
        }

        /// Uebernimmt eine Ressource der Anwendung in die angegebene Eigenschaft.
        private static void RessourceSetzen(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
        {
            Application? anwendung = Application.Current;

            // If there is no running application or the key is missing, the property is left
            // unchanged.
            if (anwendung != null && anwendung.TryGetResource(schluessel, anwendung.ActualThemeVariant, out object? wert))
            {
                ziel.SetValue(eigenschaft, wert);
            }
        }
    }
}
