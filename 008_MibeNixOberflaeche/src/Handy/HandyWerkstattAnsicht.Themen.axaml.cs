/*
 * Builds Avalonia control themes and templates in code: a card theme for Border, two TextBlock
 * themes layered on base themes, a ListBoxItem row theme with its own template, and a StackPanel
 * items panel. Brushes and base themes come from Ressource lookups by key. ListenZeilenThema plugs
 * in ZeilenVorlage as the row template, and its nested :pointerover and :selected styles can reach
 * the template's Border only because ZeilenVorlage registers that Border as "Root" in the template
 * name scope.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bereiche.Spedition;

namespace MibeNix.Oberflaeche.Handy {
    public partial class HandyWerkstattAnsicht : UserControl {
        private Teilebild TeilebildErzeugen() {
            return new Teilebild();
        }

        private ControlTheme KartenThema() {
            var thema = new ControlTheme(typeof(Border));
            // Same padding and 10-unit bottom margin as the list rows, so cards and rows line up
            // and stack with equal gaps.
            thema.Add(new Setter(Decorator.PaddingProperty, new Thickness(14.0, 12.0, 14.0, 12.0)));
            thema.Add(new Setter(Layoutable.MarginProperty, new Thickness(0.0, 0.0, 0.0, 10.0)));
            thema.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(12.0, 12.0, 12.0, 12.0)));
            thema.Add(new Setter(Border.BackgroundProperty, Ressource("PsBrushSidebar")));
            thema.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1.0, 1.0, 1.0, 1.0)));
            thema.Add(new Setter(Border.BorderBrushProperty, Ressource("PsBrushBorder")));
            return thema;
        }

        private ControlTheme HinweisTextThema() {
            var thema = new ControlTheme(typeof(TextBlock));
            // The cast throws if the looked-up entry exists but is not a ControlTheme.
            thema.BasedOn = (ControlTheme)Ressource("PsMessname");
            thema.Add(new Setter(TextBlock.FontSizeProperty, 12.5D));
            thema.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
            return thema;
        }

        private ControlTheme AbschnittTitelThema() {
            var thema = new ControlTheme(typeof(TextBlock));
            thema.BasedOn = (ControlTheme)Ressource("Klein");
            thema.Add(new Setter(Layoutable.MarginProperty, new Thickness(0.0, 12.0, 0.0, 5.0)));
            return thema;
        }

        private ControlTheme ListenZeilenThema() {
            var thema = new ControlTheme(typeof(ListBoxItem));
            thema.BasedOn = (ControlTheme)Ressource("PsListRow");
            thema.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(14.0, 12.0, 14.0, 12.0)));
            thema.Add(new Setter(Layoutable.MarginProperty, new Thickness(0.0, 0.0, 0.0, 10.0)));
            // The lambda ignores the row itself and uses only the name scope, so every row gets an
            // identical template tree.
            thema.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<ListBoxItem>((zeile, namen) => ZeilenVorlage(namen))));
            // Targets the Border named "Root" inside the row's template. If ZeilenVorlage stopped
            // registering that name, neither this style nor the selected one would match.
            thema.Add(new Style(s => s.Nesting().Class(":pointerover").Template().OfType<Border>().Name("Root")) {
                Setters = {
                    new Setter(Border.BackgroundProperty, Ressource("PsBrushSurface"))
                }
            });
            // Raising the border thickness from 1 to 2 while padding stays at 14,12 makes the
            // content area 1 unit smaller on each side when a row is selected.
            thema.Add(new Style(s => s.Nesting().Class(":selected").Template().OfType<Border>().Name("Root")) {
                Setters = {
                    new Setter(Border.BackgroundProperty, Ressource("PsBrushSurface")),
                    new Setter(Border.BorderBrushProperty, Ressource("PsBrushAccent")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(2.0, 2.0, 2.0, 2.0))
                }
            });
            return thema;
        }

        private Control ZeilenVorlage(INameScope namen) {
            var rahmen = new Border();
            rahmen.Name = "Root";
            namen.Register("Root", rahmen);
            // Corner radius is set at LocalValue priority, so no style can change it. The other
            // three values use Template priority, which the :pointerover and :selected setters
            // outrank.
            rahmen.SetValue(Border.CornerRadiusProperty, new CornerRadius(12.0, 12.0, 12.0, 12.0), BindingPriority.LocalValue);
            rahmen.SetValue(Border.BackgroundProperty, Ressource("PsBrushSidebar"), BindingPriority.Template);
            rahmen.SetValue(Border.BorderBrushProperty, Ressource("PsBrushBorder"), BindingPriority.Template);
            rahmen.SetValue(Border.BorderThicknessProperty, new Thickness(1.0, 1.0, 1.0, 1.0), BindingPriority.Template);
            // Passes the ListBoxItem's padding, 14,12 from the row theme, to the Border.
            rahmen.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));

            var inhalt = new ContentPresenter();
            rahmen.Child = inhalt;
            inhalt.Name = "PART_ContentPresenter";
            // Registering the presenter under this name lets it be found in the template's name
            // scope.
            namen.Register("PART_ContentPresenter", inhalt);
            inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            inhalt.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
            // Stretching makes row content fill the full row width.
            inhalt.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.LocalValue);
            return rahmen;
        }

        private ITemplate<Panel> ListenPanelVorlage() {
            // Each use of the template creates a fresh StackPanel, so items are stacked
            // vertically.
            return new FuncTemplate<Panel>(() => new StackPanel());
        }
    }
}
