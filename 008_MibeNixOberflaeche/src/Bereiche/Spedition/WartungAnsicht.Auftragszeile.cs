using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class WartungAnsicht
{
    /// <summary>Eine Werkstattauftragszeile als Kartenknopf: Fahrzeug, Firmenschild, Kennzeichen, Zeilentext und Chip; ein Klick wählt sie.</summary>
    private Control BuildOrderLineContent()
    {
        var knopf = new Button { Theme = FindStaticResource("WaKartenknopf") as ControlTheme };
        knopf.BindClass("Aktiv", new Binding("Aktiv"), null!);
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.WaehleCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(WartungAnsicht) }
        });
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        knopf.Content = raster;

        var texte = new StackPanel();
        raster.Children.Add(texte);

        var kopf = new StackPanel { Orientation = Orientation.Horizontal };
        texte.Children.Add(kopf);
        var fahrzeug = new TextBlock { FontSize = 13, FontWeight = FontWeight.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
        SetzeRessource(fahrzeug, StyledElement.ThemeProperty, "PsBody");
        fahrzeug.Bind(TextBlock.TextProperty, new Binding("Fahrzeug"));
        kopf.Children.Add(fahrzeug);

        var schild = new Border { Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        SetzeRessource(schild, StyledElement.ThemeProperty, "PsFirmenschild");
        schild.BindClass("bus", new Binding("Busherkunft"), null!);
        schild.Bind(IsVisibleProperty, new Binding("DataContext.ZeigeFirmenschild")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(WartungAnsicht) }
        });
        var schildText = new TextBlock();
        SetzeRessource(schildText, StyledElement.ThemeProperty, "PsFirmenschildText");
        schildText.BindClass("bus", new Binding("Busherkunft"), null!);
        schildText.Bind(TextBlock.TextProperty, new Binding("Firmenschild"));
        schild.Child = schildText;
        kopf.Children.Add(schild);

        foreach (var pfad in new[] { "Kennzeichen", "Zeilentext" })
        {
            var zeile = new TextBlock { Margin = new Thickness(0, 2, 0, 0), TextWrapping = TextWrapping.Wrap };
            SetzeRessource(zeile, StyledElement.ThemeProperty, "PsMessname");
            zeile.Bind(TextBlock.TextProperty, new Binding(pfad));
            texte.Children.Add(zeile);
        }

        var chip = new Border { CornerRadius = new CornerRadius(4), Padding = new Thickness(9, 2), Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Top };
        SetzeRessource(chip, Border.BackgroundProperty, "PsBrushReiterAktiv");
        Grid.SetColumn(chip, 1);
        var chipText = new TextBlock { FontSize = 11, FontWeight = FontWeight.SemiBold };
        SetzeRessource(chipText, TextBlock.ForegroundProperty, "PsBrushAccent");
        chipText.Bind(TextBlock.TextProperty, new Binding("Chiptext"));
        chip.Child = chipText;
        raster.Children.Add(chip);

        return knopf;
    }
}
