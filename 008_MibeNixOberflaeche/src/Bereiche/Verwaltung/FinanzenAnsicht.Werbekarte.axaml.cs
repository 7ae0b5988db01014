/*
 * Builds one finance card as a control tree: a bordered box holding a stack with a header row, two
 * text lines and a button. Each element is pushed onto the context's parent stack while its theme
 * resources and bindings are resolved, then popped, so pushes and pops must stay nested exactly
 * like the tree. Theme styles and the accent brush come from static resource keys, and displayed
 * text and the button's command come from bindings built by separate helper methods that all share
 * the same context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using System;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class FinanzenAnsicht : UserControl
{
    private partial class XamlClosure_62
    {
        /// <summary>
        /// Creates a new tree on every call and returns the outer Border as its root.
        /// </summary>
        public static object BaueWerbekarte(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);

            // Sets the target property only for the duration of one static resource lookup, then
            // resets it to null so later lookups and bindings do not see a stale target.
            object Ressource(string schluessel, AvaloniaProperty ziel)
            {
                context.ProvideTargetProperty = ziel;
                var wert = new StaticResourceExtension(schluessel).ProvideValue(context);
                context.ProvideTargetProperty = null;
                return wert;
            }

            var kasten = new Border();
            // Pushed first, so every nested lookup sees the Border as its outermost parent until
            // the final pop.
            context.PushParent(kasten);
            kasten.SetValue(StyledElement.ThemeProperty, Ressource("FinKasten", StyledElement.ThemeProperty));
            kasten.Margin = new Thickness(0, 0, 0, 10);

            var stapel = new StackPanel();
            kasten.Child = stapel;
            context.PushParent(stapel);

            var kopfzeile = new DockPanel();
            stapel.Children.Add(kopfzeile);
            context.PushParent(kopfzeile);

            var messwert = new TextBlock();
            kopfzeile.Children.Add(messwert);
            context.PushParent(messwert);
            // The right-docked value is added before the title so that the title, as the
            // DockPanel's last child, fills the remaining width and wraps there.
            DockPanel.SetDock(messwert, Dock.Right);
            messwert.SetValue(StyledElement.ThemeProperty, Ressource("PsMesswert", StyledElement.ThemeProperty));
            messwert.Bind(TextBlock.TextProperty, Preisbindung(context), context);
            context.PopParent();

            var titel = new TextBlock();
            kopfzeile.Children.Add(titel);
            context.PushParent(titel);
            titel.SetValue(StyledElement.ThemeProperty, Ressource("PsBody", StyledElement.ThemeProperty));
            titel.FontWeight = FontWeight.SemiBold;
            titel.TextWrapping = TextWrapping.Wrap;
            titel.Bind(TextBlock.TextProperty, Namensbindung(context), context);
            context.PopParent();

            // Closes the header row so the following text blocks are resolved under the stack, not
            // the DockPanel.
            context.PopParent();

            var beschreibung = new TextBlock();
            stapel.Children.Add(beschreibung);
            context.PushParent(beschreibung);
            beschreibung.SetValue(StyledElement.ThemeProperty, Ressource("PsMessname", StyledElement.ThemeProperty));
            beschreibung.Margin = new Thickness(0, 4, 0, 0);
            beschreibung.FontSize = 12;
            beschreibung.TextWrapping = TextWrapping.Wrap;
            beschreibung.Bind(TextBlock.TextProperty, Beschreibungsbindung(context), context);
            context.PopParent();

            var hinweis = new TextBlock();
            stapel.Children.Add(hinweis);
            context.PushParent(hinweis);
            hinweis.SetValue(StyledElement.ThemeProperty, Ressource("PsMessname", StyledElement.ThemeProperty));
            // The larger bottom margin separates the status line from the button below it.
            hinweis.Margin = new Thickness(0, 4, 0, 8);
            hinweis.FontSize = 12;
            hinweis.SetValue(TextBlock.ForegroundProperty, Ressource("PsBrushAccent", TextBlock.ForegroundProperty));
            hinweis.Bind(TextBlock.TextProperty, Statusbindung(context), context);
            context.PopParent();

            var aktion = new Button();
            stapel.Children.Add(aktion);
            context.PushParent(aktion);
            aktion.SetValue(StyledElement.ThemeProperty, Ressource("PsQuietButton", StyledElement.ThemeProperty));
            aktion.Padding = new Thickness(14, 6, 14, 6);
            aktion.HorizontalAlignment = HorizontalAlignment.Left;
            aktion.Bind(ContentControl.ContentProperty, Knopftextbindung(context), context);
            aktion.Bind(Button.CommandProperty, Buchenbindung(context), context);
            // A compiled binding with no path yields the binding source itself, so the command
            // receives the whole bound item as its parameter.
            context.ProvideTargetProperty = Button.CommandParameterProperty;
            var eintragBindung = new CompiledBindingExtension().ProvideValue(context);
            context.ProvideTargetProperty = null;
            aktion.Bind(Button.CommandParameterProperty, eintragBindung, context);
            context.PopParent();

            // Pops the stack and then the Border, leaving the context's parent stack as it was
            // before this card was built.
            context.PopParent();
            context.PopParent();

            return kasten;
        }
    }
}
