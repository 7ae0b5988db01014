/*
 * Builds, in code, the card that shows one job candidate: a rounded border around a header row, a
 * values section, an action button and a confirmation panel. Every binding except one reads from
 * the DataContext the card inherits, which is the candidate item. The hire button instead reaches
 * up to the enclosing JobagenturAnsicht to get its command and passes the item's Bewerber as the
 * parameter. Brushes, fonts, themes and templates are looked up by key through the given service
 * provider. Button labels are also resolved through that provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class JobagenturAnsicht : UserControl
{
    private partial class XamlClosure_49
    {
        /// <summary>
        /// Each call creates a fresh, detached control tree with no DataContext set, so every
        /// binding below stays unresolved until the card is placed where it inherits a candidate
        /// item.
        /// </summary>
        public static object Build_28(IServiceProvider serviceProvider)
        {
            var karte = new Border
            {
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(12, 12, 12, 12),
                CornerRadius = new CornerRadius(14, 14, 14, 14),
            };
            karte.SetValue(Border.BackgroundProperty, new StaticResourceExtension("PsBrushInputBg").ProvideValue(serviceProvider));

            var inhalt = new StackPanel();
            karte.Child = inhalt;

            // The middle star column takes whatever width the two auto columns leave, which gives
            // the name texts a bounded width.
            var kopf = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                },
            };
            inhalt.Children.Add(kopf);

            var gesicht = new ContentControl();
            kopf.Children.Add(gesicht);
            // A Binding with no path passes the whole candidate item to the JaGesicht template
            // rather than one of its properties.
            gesicht.Bind(ContentControl.ContentProperty, new Binding());
            gesicht.SetValue(ContentControl.ContentTemplateProperty, new StaticResourceExtension("JaGesicht").ProvideValue(serviceProvider));
            // These content controls only display templates, so taking them out of focus keeps
            // them out of the keyboard tab order.
            gesicht.Focusable = false;

            var namen = new StackPanel
            {
                Margin = new Thickness(12, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            kopf.Children.Add(namen);
            // Grid children default to column 0, so without this the names would sit on top of the
            // face.
            Grid.SetColumn(namen, 1);

            var titel = new TextBlock();
            namen.Children.Add(titel);
            titel.Bind(TextBlock.TextProperty, new Binding("Name"));
            titel.SetValue(TextBlock.FontFamilyProperty, new StaticResourceExtension("PsFont").ProvideValue(serviceProvider));
            titel.FontSize = 13.5D;
            titel.FontWeight = FontWeight.SemiBold;
            // The ellipsis can only appear because the star column caps the width; in an auto
            // column the text would simply widen the row.
            titel.TextTrimming = TextTrimming.CharacterEllipsis;
            titel.SetValue(TextBlock.ForegroundProperty, new StaticResourceExtension("PsBrushTextPrimary").ProvideValue(serviceProvider));

            var untertitel = new TextBlock
            {
                Margin = new Thickness(0, 2, 0, 0),
            };
            namen.Children.Add(untertitel);
            // The PsMessname theme supplies the subtitle's font and colour, which is why none are
            // set locally as they are for the title.
            untertitel.SetValue(StyledElement.ThemeProperty, new StaticResourceExtension("PsMessname").ProvideValue(serviceProvider));
            untertitel.TextTrimming = TextTrimming.CharacterEllipsis;
            untertitel.Bind(TextBlock.TextProperty, new Binding("Kurzzeile"));

            var fahrstil = new ContentControl();
            kopf.Children.Add(fahrstil);
            // Column 2 is auto-sized, so the driving-style template keeps its natural width and
            // the names absorb any shortage.
            Grid.SetColumn(fahrstil, 2);
            fahrstil.Bind(ContentControl.ContentProperty, new Binding());
            fahrstil.SetValue(ContentControl.ContentTemplateProperty, new StaticResourceExtension("JaFahrstil").ProvideValue(serviceProvider));
            fahrstil.Focusable = false;

            var werte = new ContentControl
            {
                Margin = new Thickness(0, 12, 0, 0),
            };
            inhalt.Children.Add(werte);
            // Like the face, the JaWerte template receives the whole item and picks its own
            // fields.
            werte.Bind(ContentControl.ContentProperty, new Binding());
            werte.SetValue(ContentControl.ContentTemplateProperty, new StaticResourceExtension("JaWerte").ProvideValue(serviceProvider));
            werte.Focusable = false;

            var aktion = new Button();
            inhalt.Children.Add(aktion);
            aktion.SetValue(StyledElement.ThemeProperty, new StaticResourceExtension("PsPrimaryButton").ProvideValue(serviceProvider));
            aktion.Margin = new Thickness(0, 12, 0, 0);
            aktion.Padding = new Thickness(16, 6, 16, 6);
            // A vertical StackPanel stretches its children by default, so right alignment keeps
            // the button at its natural width.
            aktion.HorizontalAlignment = HorizontalAlignment.Right;
            aktion.Bind(ContentControl.ContentProperty, new Binding("Knopftext"));
            aktion.Bind(Button.CommandProperty, new Binding("FrageCommand"));
            // The action button is hidden unless the item reports ZeigeKnopf;
            // its text and command come from the same item.
            aktion.Bind(Visual.IsVisibleProperty, new Binding("ZeigeKnopf"));

            // This panel holds the confirmation text and the two buttons for the hiring step.
            var schrittMenue = new Border
            {
                Margin = new Thickness(0, 12, 0, 0),
                Padding = new Thickness(12, 12, 12, 12),
                CornerRadius = new CornerRadius(12, 12, 12, 12),
            };
            inhalt.Children.Add(schrittMenue);
            schrittMenue.SetValue(Border.BackgroundProperty, new StaticResourceExtension("PsBrushFahrtZart").ProvideValue(serviceProvider));
            schrittMenue.BorderThickness = new Thickness(1, 1, 1, 1);
            schrittMenue.SetValue(Border.BorderBrushProperty, new StaticResourceExtension("PsBrushFahrtRand").ProvideValue(serviceProvider));
            // The step panel is shown only while Fragt is true, so the cancel
            // and hire buttons are unreachable otherwise.
            schrittMenue.Bind(Visual.IsVisibleProperty, new Binding("Fragt"));

            var menueInhalt = new StackPanel();
            schrittMenue.Child = menueInhalt;

            // Wrapping lets a long Fragetext grow downward instead of being cut off at the card's
            // width.
            var menueText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
            };
            menueInhalt.Children.Add(menueText);
            menueText.SetValue(TextBlock.FontFamilyProperty, new StaticResourceExtension("PsFont").ProvideValue(serviceProvider));
            menueText.FontSize = 12.5D;
            menueText.SetValue(TextBlock.ForegroundProperty, new StaticResourceExtension("PsBrushTextPrimary").ProvideValue(serviceProvider));
            menueText.Bind(TextBlock.TextProperty, new Binding("Fragetext"));

            var knoepfe = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0),
            };
            menueInhalt.Children.Add(knoepfe);

            var abbrechen = new Button();
            knoepfe.Children.Add(abbrechen);
            abbrechen.SetValue(StyledElement.ThemeProperty, new StaticResourceExtension("PsQuietButton").ProvideValue(serviceProvider));
            // The label comes from TextExtension through the service provider rather than from a
            // literal string.
            abbrechen.Content = new TextExtension("Abbrechen").ProvideValue(serviceProvider);
            // Cancel is bound to the candidate's LassEsCommand, so leaving the step panel is
            // handled by the item itself and never reaches the screen.
            abbrechen.Bind(Button.CommandProperty, new Binding("LassEsCommand"));

            var einstellen = new Button();
            knoepfe.Children.Add(einstellen);
            einstellen.SetValue(StyledElement.ThemeProperty, new StaticResourceExtension("PsPrimaryButton").ProvideValue(serviceProvider));
            einstellen.Margin = new Thickness(8, 0, 0, 0);
            einstellen.Padding = new Thickness(16, 6, 16, 6);
            einstellen.Content = new TextExtension("Einstellen").ProvideValue(serviceProvider);
            // The hire command does not belong to the candidate item. FindAncestor walks up to the
            // first JobagenturAnsicht and reads StelleEinCommand from that view's DataContext, so
            // the button has no command until the card sits inside such a view.
            einstellen.Bind(Button.CommandProperty, new Binding("DataContext.StelleEinCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(JobagenturAnsicht),
                },
            });
            // The screen's command receives the item's Bewerber value, not the card item itself.
            einstellen.Bind(Button.CommandParameterProperty, new Binding("Bewerber"));

            // The returned border stacks, top to bottom, the header, the values, the action button
            // and the step panel, in the order they were added.
            return karte;
        }
    }
}
