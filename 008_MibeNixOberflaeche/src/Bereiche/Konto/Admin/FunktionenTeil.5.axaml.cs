/*
 * Builds two list-row templates in code for the admin functions view. Each returns a Border with a
 * one-pixel bottom separator around a DockPanel. Build_4 shows a file entry's error text, with its
 * name at the right. Build_5 shows a template's target and description next to a remove button
 * that calls the view model's delete command. Both look up brushes, fonts and the button theme by
 * key through SetzeRessource, which needs the service provider handed to the builder.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using MibeNix.Contracts;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class FunktionenTeil : UserControl
{
    private partial class XamlClosure_24
    {
        public static object Build_4(IServiceProvider serviceProvider)
        {
            // Thickness runs left, top, right, bottom, so only the bottom edge is drawn, giving a
            // line between consecutive rows.
            var rahmen = new Border
            {
                Padding = new Thickness(0, 6, 0, 6),
                BorderThickness = new Thickness(0, 0, 0, 1),
            };
            SetzeRessource(serviceProvider, rahmen, Border.BorderBrushProperty, "PsBrushBorder");

            var leiste = new DockPanel();
            rahmen.Child = leiste;

            var name = new TextBlock
            {
                Margin = new Thickness(8, 0, 0, 0),
                FontSize = 12.5,
            };
            // The docked name is added before the error text because the DockPanel by default
            // stretches its last child over the remaining width; adding fehler first would make it
            // share the right edge instead.
            leiste.Children.Add(name);
            DockPanel.SetDock(name, Dock.Right);
            SetzeRessource(serviceProvider, name, TextBlock.FontFamilyProperty, "PsFont");
            SetzeRessource(serviceProvider, name, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
            name.Bind(TextBlock.TextProperty, new Binding(nameof(DateiEintragDto.Name)));

            var fehler = new TextBlock
            {
                FontSize = 12.5,
                TextWrapping = TextWrapping.Wrap,
            };
            leiste.Children.Add(fehler);
            SetzeRessource(serviceProvider, fehler, TextBlock.FontFamilyProperty, "PsFont");
            SetzeRessource(serviceProvider, fehler, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
            // The path resolves against the row's DataContext, the item being shown, not against
            // the view model.
            fehler.Bind(TextBlock.TextProperty, new Binding(nameof(DateiEintragDto.FehlerText)));

            return rahmen;
        }

        public static object Build_5(IServiceProvider serviceProvider)
        {
            var rahmen = new Border
            {
                Padding = new Thickness(0, 6, 0, 6),
                BorderThickness = new Thickness(0, 0, 0, 1),
            };
            SetzeRessource(serviceProvider, rahmen, Border.BorderBrushProperty, "PsBrushBorder");

            var leiste = new DockPanel();
            rahmen.Child = leiste;

            var entfernen = new Button
            {
                Padding = new Thickness(9, 3, 9, 3),
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
                Content = "Entfernen",
            };
            leiste.Children.Add(entfernen);
            DockPanel.SetDock(entfernen, Dock.Right);
            SetzeRessource(serviceProvider, entfernen, StyledElement.ThemeProperty, "Adminknopf");
            SetzeRessource(serviceProvider, entfernen, Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty, "PsBrushDanger");
            // The row's DataContext is the list item, so the command is fetched from the
            // DataContext of the nearest enclosing UserControl, where the admin panel view model
            // lives.
            entfernen.Bind(Button.CommandProperty, new Binding($"DataContext.{nameof(AdminpanelViewModel.DateiLoeschenCommand)}")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
            });
            // A binding with no path yields the DataContext itself, so the command receives the
            // whole row item it should delete.
            entfernen.Bind(Button.CommandParameterProperty, new Binding());

            // texte is added after the button so it becomes the filling last child, taking the
            // space left of the right-docked button.
            var texte = new StackPanel();
            leiste.Children.Add(texte);

            var ziel = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
            };
            texte.Children.Add(ziel);
            SetzeRessource(serviceProvider, ziel, TextBlock.FontFamilyProperty, "PsFont");
            SetzeRessource(serviceProvider, ziel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            ziel.Bind(TextBlock.TextProperty, new Binding(nameof(DateiVorlageDto.Ziel)));

            var beschreibung = new TextBlock
            {
                FontSize = 12.5,
            };
            texte.Children.Add(beschreibung);
            SetzeRessource(serviceProvider, beschreibung, TextBlock.FontFamilyProperty, "PsFont");
            SetzeRessource(serviceProvider, beschreibung, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
            beschreibung.Bind(TextBlock.TextProperty, new Binding(nameof(DateiVorlageDto.Beschreibung)));

            return rahmen;
        }

        private static void SetzeRessource(IServiceProvider serviceProvider, AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
        {
            // The resource is resolved once, right here; a later change to the resource under that
            // key does not reach the control.
            var wert = new StaticResourceExtension(schluessel).ProvideValue(serviceProvider);
            ziel.SetValue(eigenschaft, wert);
        }
    }
}
