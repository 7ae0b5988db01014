/*
 * Builds two item templates in code for the finance view's lists. Each template produces a
 * DockPanel row with one element docked right and a title plus a smaller detail line stacked on
 * the left. Both look up control themes by key through Thema. Rows bind to item properties by
 * name, so the item type must expose Text and Erstattungstext, plus Zeitpunkt and Beantragbar or
 * Statustext. The templates are typed on object, so a missing property is not caught when the
 * template is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Auftragswache;
using MibeNix.Finanzen;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class FinanzenAnsicht : UserControl
{
    /// <summary>
    /// Returns null when the key is not found or the resource is not a ControlTheme, so the control
    /// keeps its default look instead of failing.
    /// </summary>
    private ControlTheme? Thema(string schluessel) =>
        this.FindResource(schluessel) as ControlTheme;

    /// <summary>
    /// Zeile mit Bezeichnung und Details; rechts die Schaltfläche zum Melden,
    /// deren Befehl vom umgebenden Versicherungsbereich kommt.
    /// </summary>
    private IDataTemplate MeldbarerEintragVorlage() => new FuncDataTemplate<object>((_, _) =>
    {
        // The label is resolved once, when the row is built, by calling the markup extension
        // directly with no service provider.
        var melden = new Button
        {
            Theme = Thema("PsQuietButton"),
            Padding = new Thickness(10, 4, 10, 4),
            VerticalAlignment = VerticalAlignment.Center,
            Content = new TextExtension("Melden").ProvideValue(null!),
        };
        DockPanel.SetDock(melden, Dock.Right);
        // The button is hidden, not disabled, when Beantragbar is false, so the row shows no button
        // at all.
        melden.Bind(IsVisibleProperty, new Binding("Beantragbar"));
        // The command comes from the nearest enclosing ItemsControl's DataContext, not the row
        // item, so the row model needs no BeantragenCommand of its own.
        melden.Bind(Button.CommandProperty, new Binding("DataContext.BeantragenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl),
            },
        });
        // An empty binding passes the row item itself, so the shared command knows which entry to
        // report.
        melden.Bind(Button.CommandParameterProperty, new Binding());

        var titel = new TextBlock
        {
            Theme = Thema("PsBody"),
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap,
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Text"));

        var zeitraum = new Run();
        // The format gives day.month.year and 24-hour time; OneWay keeps the run read-only.
        zeitraum.Bind(Run.TextProperty, new Binding("Zeitpunkt") { Mode = BindingMode.OneWay, StringFormat = "{0:dd.MM.yyyy HH:mm}" });
        var status = new Run();
        status.Bind(Run.TextProperty, new Binding("Erstattungstext") { Mode = BindingMode.OneWay });

        var details = new TextBlock
        {
            Theme = Thema("PsMessname"),
            FontSize = 12,
            Inlines = new InlineCollection { zeitraum, new Run(" · "), status },
        };

        // DockPanel lays out children in order, so the button takes the right edge first and the
        // last child, the StackPanel, fills the rest; its right margin keeps the text off the
        // button.
        return new DockPanel
        {
            Margin = new Thickness(0, 0, 0, 10),
            Children =
            {
                melden,
                new StackPanel
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    Children = { titel, details },
                },
            },
        };
    });

    /// <summary>
    /// Zeile mit Bezeichnung und Hinweis; rechts der Wert.
    /// </summary>
    private IDataTemplate WertEintragVorlage() => new FuncDataTemplate<object>((_, _) =>
    {
        var wert = new TextBlock
        {
            Theme = Thema("PsMesswert"),
            VerticalAlignment = VerticalAlignment.Center,
        };
        DockPanel.SetDock(wert, Dock.Right);
        // The value shown on the right comes from the same Erstattungstext property that the other
        // template puts in its detail line.
        wert.Bind(TextBlock.TextProperty, new Binding("Erstattungstext"));

        var titel = new TextBlock
        {
            Theme = Thema("PsBody"),
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap,
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Text"));

        var hinweis = new TextBlock
        {
            Theme = Thema("PsMessname"),
            FontSize = 12,
        };
        hinweis.Bind(TextBlock.TextProperty, new Binding("Statustext"));

        // Same layout as the reportable row, with the value in place of the button.
        return new DockPanel
        {
            Margin = new Thickness(0, 0, 0, 10),
            Children =
            {
                wert,
                new StackPanel
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    Children = { titel, hinweis },
                },
            },
        };
    });
}
