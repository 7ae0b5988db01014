/*
 * Builds a status card's visual tree in code instead of XAML. The card is a themed Border holding
 * a stack: a header row with the name and speed, then status lines that show or hide through
 * bindings to the data context's SpielLaeuft, HatAuftrag and Pausiert values. Themes and brushes
 * are resolved with StaticResourceExtension, and texts come from TextExtension, both through the
 * same service provider. Every resolved value goes through Setze, which binds or assigns depending
 * on what the extension returned.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyAnsicht : UserControl
{
    private partial class Vorlagen
    {
        public static object BaueGeraetekarte(IServiceProvider dienste)
        {
            var karte = new Border();
            Setze(karte, StyledElement.ThemeProperty, Ressource("Handykarte", dienste));

            var stapel = new StackPanel();
            karte.Child = stapel;

            // The star column takes the leftover width for the name, and the Auto column is sized
            // to the speed text.
            var kopf = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            stapel.Children.Add(kopf);

            var name = new TextBlock();
            kopf.Children.Add(name);
            Setze(name, StyledElement.ThemeProperty, Ressource("PsBody", dienste));
            name.FontWeight = FontWeight.SemiBold;
            // Trimming keeps a long name inside the star column, so the speed in column 1 stays
            // visible.
            name.TextTrimming = TextTrimming.CharacterEllipsis;
            name.Bind(TextBlock.TextProperty, new Binding("Name"));

            var tempo = new TextBlock();
            kopf.Children.Add(tempo);
            Grid.SetColumn(tempo, 1);
            Setze(tempo, StyledElement.ThemeProperty, Ressource("PsBody", dienste));
            Setze(tempo, TextBlock.ForegroundProperty, Ressource("PsBrushFahrt", dienste));
            tempo.Bind(Visual.IsVisibleProperty, new Binding("SpielLaeuft"));
            // With the template as written, a Geschwindigkeit of 87.6 renders as "88 km/h",
            // because the "0" custom format rounds to a whole number.
            tempo.Bind(TextBlock.TextProperty, new Binding("Geschwindigkeit") { StringFormat = Text("{0:0} km/h", dienste) });

            var spiel = new TextBlock();
            stapel.Children.Add(spiel);
            Setze(spiel, StyledElement.ThemeProperty, Ressource("PsMessname", dienste));
            spiel.Margin = new Thickness(0, 4, 0, 0);
            spiel.Bind(Visual.IsVisibleProperty, new Binding("SpielLaeuft"));
            spiel.Bind(TextBlock.TextProperty, new Binding("Spielname") { StringFormat = Text("Im Spiel: {0}", dienste) });

            var app = new TextBlock();
            stapel.Children.Add(app);
            Setze(app, StyledElement.ThemeProperty, Ressource("PsMessname", dienste));
            app.Margin = new Thickness(0, 4, 0, 0);
            // The "!" path negates SpielLaeuft, so this line and the game line above it are never
            // visible at the same time.
            app.Bind(Visual.IsVisibleProperty, new Binding("!SpielLaeuft"));
            Setze(app, TextBlock.TextProperty, new TextExtension("In der App").ProvideValue(dienste));

            var auftrag = new TextBlock();
            stapel.Children.Add(auftrag);
            Setze(auftrag, StyledElement.ThemeProperty, Ressource("PsMessname", dienste));
            auftrag.Margin = new Thickness(0, 4, 0, 0);
            auftrag.TextWrapping = TextWrapping.Wrap;
            auftrag.Bind(Visual.IsVisibleProperty, new Binding("HatAuftrag"));

            // The job line is a sequence of inlines: freight, the separator, the start city, the
            // localized " nach " text, and the destination city. Both cities go through the same
            // Anzeige.Stadt converter.
            var fracht = new Run();
            fracht.Bind(Run.TextProperty, new Binding("Fracht"));
            auftrag.Inlines!.Add(fracht);
            auftrag.Inlines.Add(" ");
            auftrag.Inlines.Add(new Run { Text = " · " });
            auftrag.Inlines.Add(" ");

            var start = new Run();
            start.Bind(Run.TextProperty, new Binding("Startstadt") { Converter = Anzeige.Stadt });
            auftrag.Inlines.Add(start);
            auftrag.Inlines.Add(" ");

            var nach = new Run();
            Setze(nach, Run.TextProperty, new TextExtension(" nach ").ProvideValue(dienste));
            auftrag.Inlines.Add(nach);
            auftrag.Inlines.Add(" ");

            var ziel = new Run();
            ziel.Bind(Run.TextProperty, new Binding("Zielstadt") { Converter = Anzeige.Stadt });
            auftrag.Inlines.Add(ziel);

            var pause = new TextBlock();
            stapel.Children.Add(pause);
            Setze(pause, StyledElement.ThemeProperty, Ressource("PsMessname", dienste));
            pause.Margin = new Thickness(0, 4, 0, 0);
            Setze(pause, TextBlock.ForegroundProperty, Ressource("PsBrushPause", dienste));
            // The pause line appears only while Pausiert is true, and it uses its own pause brush.
            pause.Bind(Visual.IsVisibleProperty, new Binding("Pausiert"));
            Setze(pause, TextBlock.TextProperty, new TextExtension("Pause").ProvideValue(dienste));

            return karte;
        }

        /// <summary>
        /// ProvideValue may return a plain resource value or a BindingBase, so callers pass the
        /// result to Setze rather than assigning it directly.
        /// </summary>
        private static object? Ressource(string schluessel, IServiceProvider dienste) =>
            new StaticResourceExtension(schluessel).ProvideValue(dienste);

        /// <summary>
        /// The cast means TextExtension must give a string or null here, because any other type
        /// throws InvalidCastException.
        /// </summary>
        private static string? Text(string vorlage, IServiceProvider dienste) =>
            (string?)new TextExtension(vorlage).ProvideValue(dienste);

        private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
        {
            // A binding has to be attached with Bind, since SetValue would treat the binding
            // object itself as the property value.
            if (wert is BindingBase bindung)
            {
                ziel.Bind(eigenschaft, bindung);
            }
            else
            {
                ziel.SetValue(eigenschaft, wert);
            }
        }
    }
}
