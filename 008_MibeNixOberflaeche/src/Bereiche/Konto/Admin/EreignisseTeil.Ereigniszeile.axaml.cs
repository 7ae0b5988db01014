/*
 * Builds one row of the admin event list in code: a round avatar with an abbreviation, a stacked
 * name and action text, a framed role label and a button, placed in a four-column grid inside a
 * bordered row. Each text is bound to a property of the row's data context. Fonts, brushes and the
 * button theme are looked up by the helper at the end, using the control's current theme variant.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Zeile der Admin-Ereignisliste — Avatar, Name, Aktion, Rolle und Steckbrief-Knopf.</summary>
public partial class EreignisseTeil : UserControl
{
    /// <summary>
    /// Each call returns a new, independent control tree, and its bindings resolve against whatever
    /// data context the returned border receives or inherits.
    /// </summary>
    internal Control BaueZeile()
    {
        var kuerzel = new TextBlock();
        SetzeRessource(kuerzel, TextBlock.FontFamilyProperty, "PsFont");
        kuerzel.FontSize = 12;
        kuerzel.FontWeight = FontWeight.SemiBold;
        SetzeRessource(kuerzel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        kuerzel.HorizontalAlignment = HorizontalAlignment.Center;
        kuerzel.VerticalAlignment = VerticalAlignment.Center;
        kuerzel.Bind(TextBlock.TextProperty, new Binding("Abkuerzung"));

        // A corner radius of half the 30-unit size makes the border a circle, and the right margin
        // of 10 keeps it apart from the text column.
        var avatar = new Border
        {
            Width = 30,
            Height = 30,
            CornerRadius = new CornerRadius(15),
            Margin = new Thickness(0, 0, 10, 0),
        };
        Grid.SetColumn(avatar, 0);
        SetzeRessource(avatar, Border.BackgroundProperty, "PsBrushAccentDeep");
        avatar.Child = kuerzel;

        var name = new TextBlock();
        SetzeRessource(name, TextBlock.FontFamilyProperty, "PsFont");
        name.FontSize = 13;
        name.FontWeight = FontWeight.SemiBold;
        SetzeRessource(name, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        name.Bind(TextBlock.TextProperty, new Binding("Benutzername"));

        var aktion = new TextBlock();
        SetzeRessource(aktion, TextBlock.FontFamilyProperty, "PsFont");
        aktion.FontSize = 12;
        SetzeRessource(aktion, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        // Wrapping lets long action text take several lines inside the star column instead of
        // pushing the role and button aside.
        aktion.TextWrapping = TextWrapping.Wrap;
        aktion.Bind(TextBlock.TextProperty, new Binding("AuthentAktion"));

        var angaben = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(angaben, 1);
        angaben.Children.Add(name);
        angaben.Children.Add(aktion);

        var rolle = new TextBlock();
        SetzeRessource(rolle, TextBlock.FontFamilyProperty, "PsFont");
        rolle.FontSize = 11;
        SetzeRessource(rolle, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        rolle.Bind(TextBlock.TextProperty, new Binding("RolleZuweisung"));

        var rollenRahmen = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1, 8, 1),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
        };
        SetzeRessource(rollenRahmen, Border.BorderBrushProperty, "PsBrushBorder");
        rollenRahmen.Child = rolle;

        var rollenSpalte = new Grid { Margin = new Thickness(10, 0, 0, 0) };
        Grid.SetColumn(rollenSpalte, 2);
        rollenSpalte.Children.Add(rollenRahmen);

        var steckbrief = new Button();
        Grid.SetColumn(steckbrief, 3);
        SetzeRessource(steckbrief, StyledElement.ThemeProperty, "Adminknopf");
        steckbrief.Padding = new Thickness(10, 4, 10, 4);
        steckbrief.Margin = new Thickness(6, 0, 0, 0);
        steckbrief.VerticalAlignment = VerticalAlignment.Center;
        steckbrief.Content = "Steckbrief";
        // The path starts at the DataContext of the nearest ancestor UserControl, because the
        // row's own context is the list item, which does not carry this command.
        steckbrief.Bind(Button.CommandProperty, new Binding("DataContext.NavigiereZuFigurCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl),
            },
        });
        // An empty binding yields the data context itself, so the command receives the whole row
        // item.
        steckbrief.Bind(Button.CommandParameterProperty, new Binding());

        // The avatar, role and button columns take their natural width, and the text column fills
        // the rest. The column indexes set above must match these four definitions.
        var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto") };
        raster.Children.Add(avatar);
        raster.Children.Add(angaben);
        raster.Children.Add(rollenSpalte);
        raster.Children.Add(steckbrief);

        // Only a 1-unit top border is drawn, so stacked rows are divided by single lines.
        var zeile = new Border
        {
            Padding = new Thickness(0, 8, 0, 8),
            BorderThickness = new Thickness(0, 1, 0, 0),
        };
        SetzeRessource(zeile, Border.BorderBrushProperty, "PsBrushBorder");
        zeile.Child = raster;
        return zeile;
    }

    /// <summary>
    /// If the key is not found, the property keeps its default and no error is raised. The value is
    /// set once, so a later theme change does not update it.
    /// </summary>
    private void SetzeRessource(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        if (this.TryFindResource(schluessel, ActualThemeVariant, out var wert))
        {
            ziel.SetValue(eigenschaft, wert);
        }
    }
}
