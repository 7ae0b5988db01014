/*
 * Builds the item templates for showing findings, messages and action buttons in code rather than
 * markup. Each template makes fresh controls per item and binds them by property name to that
 * item. Fonts, brushes and the button theme come from resource lookups that resolve once the
 * control sits in the visual tree. Action buttons send their own item to a command on the
 * surrounding UserControl's data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class AuffaelligTeil : UserControl
    {
        internal static readonly FuncDataTemplate<object> Befundvorlage = new FuncDataTemplate<object>((_, _) =>
        {
            var kopf = new DockPanel();

            var punkte = Textzeile(12.5, "PsBrushTextQuiet", new Binding("Punkte") { StringFormat = "{0} Punkte" });
            // In a DockPanel the last child fills the remaining space, so the points label must be
            // docked right and added before the title, which is added last.
            DockPanel.SetDock(punkte, Dock.Right);
            punkte.Margin = new Thickness(10, 0, 0, 0);
            kopf.Children.Add(punkte);

            var titel = Textzeile(13, "PsBrushTextPrimary", new Binding("Titel"));
            titel.FontWeight = FontWeight.SemiBold;
            titel.TextWrapping = TextWrapping.Wrap;
            kopf.Children.Add(titel);

            var beschreibung = Textzeile(12.5, "PsBrushTextQuiet", new Binding("Beschreibung"));
            beschreibung.TextWrapping = TextWrapping.Wrap;

            var zeitpunkt = Textzeile(12.5, "PsBrushTextQuiet", new Binding("Zeitpunkt"));
            zeitpunkt.TextWrapping = TextWrapping.Wrap;

            var panel = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
            panel.Children.Add(kopf);
            panel.Children.Add(beschreibung);
            panel.Children.Add(zeitpunkt);
            return panel;
        });

        internal static readonly FuncDataTemplate<object> Meldungsvorlage = new FuncDataTemplate<object>((_, _) =>
        {
            var warnung = Textzeile(13, "PsBrushDanger", new Binding("Text"));
            warnung.TextWrapping = TextWrapping.Wrap;
            // Both text blocks share one grid cell, and the opposite IstWarnung bindings keep
            // exactly one of them visible, so a warning shows in the danger brush.
            warnung.Bind(Visual.IsVisibleProperty, new Binding("IstWarnung"));

            var normal = Textzeile(13, "PsBrushTextPrimary", new Binding("Text"));
            normal.TextWrapping = TextWrapping.Wrap;
            normal.Bind(Visual.IsVisibleProperty, new Binding("!IstWarnung"));

            var raster = new Grid { Margin = new Thickness(0, 6, 0, 0) };
            raster.Children.Add(warnung);
            raster.Children.Add(normal);
            return raster;
        });

        /// <summary>
        /// A WrapPanel lets action buttons flow onto a new row when space runs out.
        /// </summary>
        internal static readonly ITemplate<Panel?> Aktionsleiste = new FuncTemplate<Panel?>(() => new WrapPanel());

        internal static readonly FuncDataTemplate<object> Aktionsknopf = new FuncDataTemplate<object>((_, _) =>
        {
            var knopf = new Button
            {
                Padding = new Thickness(9, 3, 9, 3),
                FontSize = 12,
                Margin = new Thickness(0, 0, 6, 0)
            };
            knopf.Bind(StyledElement.ThemeProperty, knopf.GetResourceObservable("Adminknopf"));
            knopf.Bind(ContentControl.ContentProperty, new Binding("Beschriftung"));
            // The button's own data context is the action item, so the command comes from the
            // nearest ancestor UserControl's DataContext via the Path set in the initializer,
            // DataContext.AktionCommand.
            knopf.Bind(Button.CommandProperty, new Binding("DataContext." + nameof(AdminpanelViewModel) + "Befehl")
            {
                Path = "DataContext.AktionCommand",
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            });
            // A path-less binding passes the item itself, so the command learns which action was
            // clicked.
            knopf.Bind(Button.CommandParameterProperty, new Binding());
            return knopf;
        });

        private static TextBlock Textzeile(double schriftgroesse, string vordergrund, Binding text)
        {
            var block = new TextBlock { FontSize = schriftgroesse };
            // Resources are looked up as observables because the new block is not in the tree yet,
            // and the values arrive once it is attached.
            block.Bind(TextBlock.FontFamilyProperty, block.GetResourceObservable("PsFont"));
            block.Bind(TextBlock.ForegroundProperty, block.GetResourceObservable(vordergrund));
            block.Bind(TextBlock.TextProperty, text);
            return block;
        }
    }
}
