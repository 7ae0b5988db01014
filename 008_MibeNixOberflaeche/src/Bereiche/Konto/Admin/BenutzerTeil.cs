/*
 * Builds, in code, the controls that item templates in the user panel repeat for each entry:
 * action buttons, copyable text lines, separator rows, a wrapping button bar, small template
 * buttons and plain text lines. Each factory returns a new control whose content, text and state
 * bind to the item in its DataContext. Commands come instead through AdminpanelBindung, which
 * reads them from the DataContext of the nearest enclosing UserControl, so one command on that
 * view model serves every item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin {
    public partial class BenutzerTeil : global::Avalonia.Controls.UserControl {
        private partial class Vorlagen {
            /// <summary>
            /// The "DataContext." prefix starts the path at the found ancestor's data rather than
            /// at the control itself, so pfad "X" resolves to ancestor.DataContext.X.
            /// </summary>
            private static Binding AdminpanelBindung(string pfad) {
                return new Binding("DataContext." + pfad) {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) {
                        AncestorType = typeof(UserControl)
                    }
                };
            }

            public static Control AktionsknopfBauen() {
                var knopf = new Button();
                // A dynamic resource keeps the theme tied to the key "Adminknopf", so a replaced
                // resource restyles buttons already built.
                knopf[!StyledElement.ThemeProperty] = new DynamicResourceExtension("Adminknopf");
                knopf.Padding = new Thickness(12, 6, 12, 6);
                knopf.FontSize = 13;
                knopf.Margin = new Thickness(0, 0, 6, 6);
                // Classes "rot" and "gruen" are added or removed as Rot and Gruen change;
                // both can be set at once, and then the style order decides.
                knopf.BindClass("rot", new Binding("Rot"), null);
                knopf.BindClass("gruen", new Binding("Gruen"), null);
                knopf[!ContentControl.ContentProperty] = new Binding("Text");
                // A button the role may not use stays in the row, locked, with its reason as tip.
                knopf[!InputElement.IsEnabledProperty] = new Binding("Darf");
                knopf[!ToolTip.TipProperty] = new Binding("Tipp");
                // Without this a disabled button shows no tip, and the reason it is locked would
                // stay hidden.
                ToolTip.SetShowOnDisabled(knopf, true);
                knopf[!Button.CommandProperty] = AdminpanelBindung("BenutzerEingriffCommand");
                // An empty Binding passes the current item itself, so BenutzerEingriffCommand
                // receives the whole entry rather than one property.
                knopf[!Button.CommandParameterProperty] = new Binding();
                return knopf;
            }

            public static Control KopierbareZeileBauen() {
                var zeile = new SelectableTextBlock();
                zeile[!StyledElement.ThemeProperty] = new DynamicResourceExtension("PsKopierbar");
                zeile.Margin = new Thickness(0, 0, 0, 4);
                // The empty binding makes the item itself the shown text.
                zeile[!TextBlock.TextProperty] = new Binding();
                return zeile;
            }

            public static Control TrennzeileBauen() {
                // Only the top edge has thickness, so each separator row draws a line above its
                // text.
                var rahmen = new Border {
                    Padding = new Thickness(0, 6, 0, 6),
                    BorderThickness = new Thickness(0, 1, 0, 0)
                };
                rahmen[!Border.BorderBrushProperty] = new DynamicResourceExtension("PsBrushBorder");
                var text = new SelectableTextBlock();
                text[!StyledElement.ThemeProperty] = new DynamicResourceExtension("PsKopierbar");
                text.FontSize = 12.5;
                text[!TextBlock.TextProperty] = new Binding();
                rahmen.Child = text;
                return rahmen;
            }

            public static Control KnopfleisteBauen() {
                // The panel gets no settings here; buttons placed in it flow onto a new line when
                // the row is full.
                return new WrapPanel();
            }

            public static Control KleinerKnopfBauen() {
                var knopf = new Button();
                knopf[!StyledElement.ThemeProperty] = new DynamicResourceExtension("Adminknopf");
                knopf.Padding = new Thickness(9, 3, 9, 3);
                knopf.FontSize = 12;
                knopf.Margin = new Thickness(0, 0, 6, 0);
                knopf[!ContentControl.ContentProperty] = new Binding("Name");
                // Like the action button, it passes the whole item to a command on the enclosing
                // panel's view model.
                knopf[!Button.CommandProperty] = AdminpanelBindung("SetzeVerwarnvorlageCommand");
                knopf[!Button.CommandParameterProperty] = new Binding();
                return knopf;
            }

            public static Control TextzeileBauen() {
                var text = new TextBlock();
                // Unlike the copyable lines, this text shows the item's Anzeige property and
                // cannot be selected.
                text[!TextBlock.TextProperty] = new Binding("Anzeige");
                return text;
            }
        }
    }
}
