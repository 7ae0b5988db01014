/*
 * Builds, in code, the control themes and the data template that the DispoAnsicht user control
 * uses for its text, cards, badges, header buttons and list rows. Each public factory takes an
 * IResourceHost, looks up named base themes and brushes through the private Ressource helper, and
 * returns a newly created theme on every call, with nothing cached between calls. Text themes set
 * BasedOn to a looked-up theme and then add only the values that differ, such as font size. The
 * header button theme pairs a control template that registers a TextBlock named Kopf with a nested
 * pointer-over style that targets that same name.
 */
#pragma warning disable CS1591

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung {
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Primitives;
    using global::Avalonia.Controls.Templates;
    using global::Avalonia.Data;
    using global::Avalonia.Input;
    using global::Avalonia.Layout;
    using global::Avalonia.Media;
    using global::Avalonia.Media.Immutable;
    using global::Avalonia.Styling;
    using global::MibeNix.Contracts.Dispo;
    
    
    public partial class DispoAnsicht : global::Avalonia.Controls.UserControl {
        
        private static partial class Vorlagen {
            
            /// <summary>
            /// Shared lookup for every factory here; it passes the key to FindResource on the given
            /// host, so which theme or brush is used depends on the resources reachable from that
            /// host when the factory runs.
            /// </summary>
            private static object? Ressource(IResourceHost ressourcen, string schlüssel) {
                return ressourcen.FindResource(schlüssel);
            }
            
            /// <summary>
            /// Takes the looked-up PsMessname theme as its base and overrides only the font size,
            /// so every other setting comes from that base theme.
            /// </summary>
            public static ControlTheme MessnameKlein(IResourceHost ressourcen) {
                ControlTheme theme = new ControlTheme(typeof(TextBlock));
                theme.BasedOn = (ControlTheme?)Ressource(ressourcen, "PsMessname");
                theme.Setters.Add(new Setter(TextBlock.FontSizeProperty, 12.0));
                return theme;
            }
            
            public static ControlTheme LabelMittel(IResourceHost ressourcen) {
                ControlTheme theme = new ControlTheme(typeof(TextBlock));
                theme.BasedOn = (ControlTheme?)Ressource(ressourcen, "PsLabel");
                theme.Setters.Add(new Setter(TextBlock.FontSizeProperty, 13.0));
                return theme;
            }
            
            /// <summary>
            /// Card container for a Border: the bottom margin of 10 with no top margin gives 10
            /// units of space between cards stacked one below another, and the padding is wider
            /// horizontally (16) than vertically (12).
            /// </summary>
            public static ControlTheme Karte(IResourceHost ressourcen) {
                ControlTheme theme = new ControlTheme(typeof(Border));
                theme.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 10)));
                theme.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(16, 12, 16, 12)));
                theme.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(12)));
                theme.Setters.Add(new Setter(Border.BackgroundProperty, Ressource(ressourcen, "PsBrushSurface")));
                theme.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
                theme.Setters.Add(new Setter(Border.BorderBrushProperty, Ressource(ressourcen, "PsBrushBorder")));
                return theme;
            }
            
            /// <summary>
            /// Badge for a Border: the left margin of 8 separates it from whatever stands before it
            /// in a row, and vertical centring lines it up with neighbouring text of a different
            /// height.
            /// </summary>
            public static ControlTheme Plakette(IResourceHost ressourcen) {
                ControlTheme theme = new ControlTheme(typeof(Border));
                theme.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(7, 2, 7, 2)));
                theme.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(6)));
                theme.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(8, 0, 0, 0)));
                theme.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
                theme.Setters.Add(new Setter(Border.BackgroundProperty, Ressource(ressourcen, "PsBrushAbteilung")));
                theme.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
                theme.Setters.Add(new Setter(Border.BorderBrushProperty, Ressource(ressourcen, "PsBrushBorder")));
                return theme;
            }
            
            public static ControlTheme TextHervorgehoben(IResourceHost ressourcen) {
                ControlTheme theme = new ControlTheme(typeof(TextBlock));
                theme.BasedOn = (ControlTheme?)Ressource(ressourcen, "PsBody");
                theme.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold));
                theme.Setters.Add(new Setter(TextBlock.ForegroundProperty, Ressource(ressourcen, "PsBrushTextPrimary")));
                return theme;
            }
            
            /// <summary>
            /// Header button that shows its content as plain text, with no border or padding and a
            /// hand cursor; it cannot take keyboard focus, and it aligns left instead of
            /// stretching.
            /// </summary>
            public static ControlTheme KopfSchaltfläche(IResourceHost ressourcen) {
                ControlTheme theme = new ControlTheme(typeof(Button));
                theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(16777215u)));
                theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
                theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0)));
                theme.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
                theme.Setters.Add(new Setter(InputElement.FocusableProperty, false));
                theme.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left));
                // The template replaces the button's usual visual tree, so the button shows only
                // the Kopf TextBlock built in KopfVorlage.
                theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, KopfVorlage(ressourcen)));
                
                // While the pointer is over the button, this style recolours the templated
                // TextBlock named Kopf; it matches by name, so renaming Kopf in KopfVorlage would
                // stop the highlight from applying.
                Style hervorheben = new Style(auswahl => Selectors.Nesting(null).Class(":pointerover").Template().OfType(typeof(TextBlock)).Name("Kopf"));
                hervorheben.Setters.Add(new Setter(TextBlock.ForegroundProperty, Ressource(ressourcen, "PsBrushTextPrimary")));
                theme.Children.Add(hervorheben);
                return theme;
            }
            
            /// <summary>
            /// Each button that uses this template gets its own TextBlock, registered in the
            /// template's name scope under Kopf so that the nested style in KopfSchaltfläche can
            /// find it.
            /// </summary>
            private static IControlTemplate KopfVorlage(IResourceHost ressourcen) {
                return new FuncControlTemplate<Button>((schaltfläche, namensraum) => {
                    TextBlock kopf = new TextBlock { Name = "Kopf" };
                    namensraum.Register("Kopf", kopf);
                    // Theme and margin are set at Template priority, the level used for values
                    // that come from a control template, instead of as local values.
                    kopf.SetValue(StyledElement.ThemeProperty, (ControlTheme?)Ressource(ressourcen, "Label"), BindingPriority.Template);
                    kopf.SetValue(Layoutable.MarginProperty, new Thickness(0), BindingPriority.Template);
                    // The button's Content is bound to the TextBlock's Text, so the header shows
                    // whatever content the button is given.
                    kopf.Bind(TextBlock.TextProperty, new TemplateBinding(ContentControl.ContentProperty));
                    return kopf;
                });
            }
            
            /// <summary>
            /// List row theme: the given padding is added on top of the looked-up PsListRow theme,
            /// so every other row setting comes from that base.
            /// </summary>
            public static ControlTheme Listenzeile(IResourceHost ressourcen) {
                ControlTheme theme = new ControlTheme(typeof(ListBoxItem));
                theme.BasedOn = (ControlTheme?)Ressource(ressourcen, "PsListRow");
                theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 7, 12, 7)));
                return theme;
            }
            
            public static ControlTheme ZeilenText(IResourceHost ressourcen) {
                ControlTheme theme = new ControlTheme(typeof(TextBlock));
                theme.BasedOn = (ControlTheme?)Ressource(ressourcen, "PsBody");
                theme.Setters.Add(new Setter(TextBlock.FontSizeProperty, 13.0));
                theme.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
                theme.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
                return theme;
            }
            
            /// <summary>
            /// Single-line name in a row: wrapping is turned off and trimming is set, so a long
            /// name is cut off with an ellipsis instead of making the row taller.
            /// </summary>
            public static ControlTheme ZeilenMessname(IResourceHost ressourcen) {
                ControlTheme theme = new ControlTheme(typeof(TextBlock));
                theme.BasedOn = (ControlTheme?)Ressource(ressourcen, "Messname");
                theme.Setters.Add(new Setter(TextBlock.FontSizeProperty, 12.0));
                theme.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.NoWrap));
                theme.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
                return theme;
            }
            
            /// <summary>
            /// Template for Frachtangebot items; each row is built by FrachtangebotZeile from the
            /// resource host alone, without passing the angebot item to it.
            /// </summary>
            public static IDataTemplate FrachtangebotVorlage(IResourceHost ressourcen) {
                return new FuncDataTemplate<Frachtangebot>((angebot, namensraum) => FrachtangebotZeile(ressourcen));
            }
        }
    }
}
