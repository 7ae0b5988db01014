using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class UebertragungsblattAnsicht : UserControl
{
    private static ControlTheme ErstelleListeneintragThema()
    {
        // Plain list entry: the template holds only a content presenter, with no background or
        // border, so rows show no hover or selection styling.
        var thema = new ControlTheme(typeof(ListBoxItem));
        // Entries never take keyboard focus.
        thema.Setters.Add(new Setter(InputElement.FocusableProperty, false));
        thema.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty,
            new FuncControlTemplate<ListBoxItem>((eintrag, namensraum) =>
            {
                var praesentator = new ContentPresenter { Name = "PART_ContentPresenter" };
                // Registered under the part name ContentControl expects for its presenter.
                namensraum.Register("PART_ContentPresenter", praesentator);
                praesentator.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
                praesentator.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
                praesentator.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
                return praesentator;
            })));
        return thema;
    }

    private IDataTemplate ErstelleTextVorlage() =>
        new FuncDataTemplate<string>((_, _) => ErstelleTextzeile("PsMessname"));

    private IDataTemplate ErstelleFehlertextVorlage() =>
        new FuncDataTemplate<string>((_, _) => ErstelleTextzeile("PsError"));

    private TextBlock ErstelleTextzeile(string themaSchluessel)
    {
        var text = new TextBlock
        {
            Theme = this.FindResource(themaSchluessel) as ControlTheme,
            Margin = new Thickness(0, 0, 0, 3),
            TextWrapping = TextWrapping.Wrap
        };
        // An empty binding binds to the data context itself, here the string item.
        text.Bind(TextBlock.TextProperty, new Binding());
        return text;
    }

    private IDataTemplate ErstelleHinderniszeilenVorlage() =>
        new FuncDataTemplate<Uebertragungshinderniszeile>((_, _) =>
        {
            // The bottom margin of 12 separates one blocking row from the next.
            var stapel = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };

            var meldung = new TextBlock
            {
                Theme = this.FindResource("PsError") as ControlTheme,
                Margin = new Thickness(0, 0, 0, 3),
                TextWrapping = TextWrapping.Wrap
            };
            meldung.Bind(TextBlock.TextProperty, new Binding("Text"));
            stapel.Children.Add(meldung);

            var einzelheiten = new ItemsControl
            {
                Margin = new Thickness(12, 0, 0, 0),
                ItemTemplate = this.FindResource("UeText") as IDataTemplate
            };
            einzelheiten.Bind(ItemsControl.ItemsSourceProperty, new Binding("Eintraege"));
            // Hidden when there are no details, so the empty list takes no space.
            einzelheiten.Bind(Visual.IsVisibleProperty, new Binding("HatEintraege"));
            stapel.Children.Add(einzelheiten);

            var hinweis = new TextBlock
            {
                Theme = this.FindResource("PsMessname") as ControlTheme,
                Margin = new Thickness(12, 0, 0, 3),
                TextWrapping = TextWrapping.Wrap
            };
            hinweis.Bind(TextBlock.TextProperty, new Binding("Weitertext"));
            // Hidden without a hint; otherwise its bottom margin of 3 would still leave a gap.
            hinweis.Bind(Visual.IsVisibleProperty, new Binding("HatWeitere"));
            stapel.Children.Add(hinweis);

            var aktion = new Button
            {
                Theme = this.FindResource("PsQuietButton") as ControlTheme,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 6, 0, 0),
                Padding = new Thickness(12, 0, 12, 0),
                Height = 32
            };
            aktion.Bind(ContentControl.ContentProperty, new Binding("Knopftext"));
            aktion.Bind(Button.CommandProperty, new Binding("SpringeCommand"));
            aktion.Bind(Visual.IsVisibleProperty, new Binding("ZeigeKnopf"));
            stapel.Children.Add(aktion);

            return stapel;
        });

    private IDataTemplate ErstelleWahlVorlage() =>
        new FuncDataTemplate<Uebertragungswahl>((wahl, _) => ErstelleWahlAnsicht(wahl));
}
