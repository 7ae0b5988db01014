/*
 * Builds, in code, the visual row for one trip entry in the admin list, with no XAML template. A
 * row has a narrow coloured stripe, a title and subtitle, and a status badge. Every data binding
 * resolves against the row's DataContext. Fonts and brushes are looked up by resource key through
 * RessourceBinden, so they follow resource changes instead of being fixed when the row is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Gemeinsam.Dienste;
using MibeNix.Gemeinsam.Modelle;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class FahrtenTeil : UserControl
    {
        /// <summary>
        /// The grid has three columns: a fixed 4-pixel column for the stripe, a star column for the
        /// texts, and an auto-sized column that is as wide as the status badge.
        /// </summary>
        private static Control FahrtZeileBauen()
        {
            var zeile = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(4, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto)
                }
            };

            var streifen = new Border
            {
                Height = 34,
                CornerRadius = new CornerRadius(2),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(streifen, 0);
            streifen.Classes.Add("streifen");
            // Each colour class is present only while its bound flag is true. If several flags are
            // true at once, the stripe carries several classes. If none is true, only "streifen"
            // remains.
            streifen.BindClass("rot", new Binding("IstRot"), null);
            streifen.BindClass("cyan", new Binding("IstCyan"), null);
            streifen.BindClass("gruen", new Binding("IstGruen"), null);
            streifen.BindClass("navy", new Binding("IstNavy"), null);
            zeile.Children.Add(streifen);

            var texte = new StackPanel
            {
                Margin = new Thickness(10, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(texte, 1);

            var titel = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // Both text blocks use ellipsis trimming so that long titles shrink into the star
            // column and do not push the status column aside.
            RessourceBinden(titel, TextBlock.FontFamilyProperty, "PsFont");
            RessourceBinden(titel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
            texte.Children.Add(titel);

            var untertitel = new TextBlock
            {
                FontSize = 12.5,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            RessourceBinden(untertitel, TextBlock.FontFamilyProperty, "PsFont");
            RessourceBinden(untertitel, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
            untertitel.Bind(TextBlock.TextProperty, new Binding("Untertitel"));
            texte.Children.Add(untertitel);

            zeile.Children.Add(texte);

            var status = new Grid
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(status, 2);
            // The five badges share one grid cell and all show the same StatusText. They differ
            // only in border and text brushes, so the bound flag of each decides which ones
            // appear.
            status.Children.Add(StatusMarkeBauen("PsBrushAccent", "PsBrushAccentBright", "IstAktiv"));
            status.Children.Add(StatusMarkeBauen("PsBrushPauseRand", "PsBrushPause", "IstPausiert"));
            status.Children.Add(StatusMarkeBauen("PsBrushFahrtRand", "PsBrushFahrt", "IstUnterwegs"));
            status.Children.Add(StatusMarkeBauen("PsBrushDangerRand", "PsBrushDanger", "HatFehler"));
            status.Children.Add(StatusMarkeBauen("PsBrushBorder", "PsBrushTextQuiet", "IstSonstig"));
            zeile.Children.Add(status);

            return zeile;
        }

        private static Border StatusMarkeBauen(string randSchluessel, string textSchluessel, string sichtbarPfad)
        {
            var marke = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 1, 8, 1),
                BorderThickness = new Thickness(1)
            };
            RessourceBinden(marke, Border.BorderBrushProperty, randSchluessel);
            // Visibility is bound to a data path rather than a resource, so the caller's flag name
            // (for example "IstPausiert") must exist on the row's data.
            marke.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

            var text = new TextBlock
            {
                FontSize = 11
            };
            RessourceBinden(text, TextBlock.FontFamilyProperty, "PsFont");
            RessourceBinden(text, TextBlock.ForegroundProperty, textSchluessel);
            text.Bind(TextBlock.TextProperty, new Binding("StatusText"));
            marke.Child = text;

            return marke;
        }

        private static void RessourceBinden(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
        {
            // GetResourceObservable emits the current value for the key and emits again when the
            // resource changes, and the binding keeps the property in step with it.
            ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
        }
    }
}
