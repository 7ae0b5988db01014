/*
 * Builds in code the controls for one row of a history list, the wrapping panel that holds reason
 * buttons, and one reason button. Each builder ignores its service provider and returns a new,
 * unattached control tree whose bindings resolve against the data context it later receives. Theme
 * values are attached through Ressource as resource lookups, so they resolve once the control sits
 * where the key is found, and they follow later resource changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bereiche.Konto.Admin;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AntraegeTeil : UserControl
{
    private partial class XamlClosure_15
    {
        public static object BaueVerlaufszeile(IServiceProvider dienste)
        {
            // Only the top edge is drawn, so stacked rows are separated by a single line.
            var zeile = new Border
            {
                Padding = new Thickness(0, 5, 0, 5),
                BorderThickness = new Thickness(0, 1, 0, 0)
            };
            Ressource(zeile, Border.BorderBrushProperty, "PsBrushBorder");

            var leiste = new DockPanel();
            zeile.Child = leiste;

            var nebentext = new TextBlock();
            leiste.Children.Add(nebentext);
            // The time text is docked right and added before the main text, because the last
            // DockPanel child takes the remaining space; reversing the order would stretch the
            // time instead.
            DockPanel.SetDock(nebentext, Dock.Right);
            nebentext.Margin = new Thickness(8, 0, 0, 0);
            Ressource(nebentext, TextBlock.FontFamilyProperty, "PsFont");
            nebentext.FontSize = 12.5;
            Ressource(nebentext, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
            nebentext.Bind(TextBlock.TextProperty, new Binding("Verlaufszeit"));

            var haupttext = new TextBlock();
            leiste.Children.Add(haupttext);
            Ressource(haupttext, TextBlock.FontFamilyProperty, "PsFont");
            haupttext.FontSize = 12.5;
            Ressource(haupttext, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            haupttext.TextWrapping = TextWrapping.Wrap;
            haupttext.Bind(TextBlock.TextProperty, new Binding("Verlaufstext"));

            return zeile;
        }

        public static object BaueGruendeleiste(IServiceProvider dienste)
        {
            return new WrapPanel();
        }

        public static object BaueGrundknopf(IServiceProvider dienste)
        {
            var knopf = new Button();
            Ressource(knopf, StyledElement.ThemeProperty, "PsHuelle");
            // Zero padding leaves the inner border's padding as the only spacing around the label.
            knopf.Padding = new Thickness(0, 0, 0, 0);
            knopf.Margin = new Thickness(0, 0, 6, 6);
            // The button's own data context is the reason item, so the command is taken from the
            // nearest UserControl's data context instead.
            knopf.Bind(Button.CommandProperty, new Binding("DataContext.WaehleAblehnungsgrundCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            // An empty binding passes the whole reason item as the parameter, the same value the
            // label shows.
            knopf.Bind(Button.CommandParameterProperty, new Binding());

            var rahmen = new Border();
            knopf.Content = rahmen;
            rahmen.CornerRadius = new CornerRadius(4, 4, 4, 4);
            rahmen.Padding = new Thickness(10, 5, 10, 5);
            rahmen.BorderThickness = new Thickness(1, 1, 1, 1);
            Ressource(rahmen, Border.BorderBrushProperty, "PsBrushBorder");

            var beschriftung = new TextBlock();
            rahmen.Child = beschriftung;
            Ressource(beschriftung, TextBlock.FontFamilyProperty, "PsFont");
            beschriftung.FontSize = 12.5;
            Ressource(beschriftung, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            beschriftung.Bind(TextBlock.TextProperty, new Binding());

            return knopf;
        }

        private static void Ressource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
        {
            ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
        }
    }
}
