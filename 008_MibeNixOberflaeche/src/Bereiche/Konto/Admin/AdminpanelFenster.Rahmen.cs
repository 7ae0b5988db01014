using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AdminpanelFenster
{
    /// <summary>Breit genug für die Eingangsleiste; bis zur ersten Größenänderung wahr.</summary>
    public static readonly StyledProperty<bool> BreitProperty =
        AvaloniaProperty.Register<AdminpanelFenster, bool>(nameof(Breit), true);

    public bool Breit
    {
        get => GetValue(BreitProperty);
        set => SetValue(BreitProperty, value);
    }

    public AdminpanelFenster(AdminpanelViewModel modell)
    {
        BaueOberflaeche();
        DataContext = modell;
        Opened += async (_, _) => await modell.InitializeAsync();
        Closed += (_, _) => modell.Beende();
        SizeChanged += (_, e) => Breit = e.NewSize.Width >= 1100;
    }

    private static IResourceProvider GemeinsameRessourcen() => AdminStile.Laden();

    /// <summary>Eine Gruppe der Seitenleiste: Überschrift und ihre Bereichsknöpfe.</summary>
    private Control BaueNavigruppe() => new StackPanel
    {
        Children =
        {
            new TextBlock
            {
                Theme = Thema("PsLabel"),
                FontSize = 11,
                Margin = new Thickness(10, 12, 10, 4),
                [!TextBlock.TextProperty] = new Binding("Name")
            },
            new ItemsControl
            {
                [!ItemsControl.ItemsSourceProperty] = new Binding("Eintraege"),
                ItemTemplate = new FuncDataTemplate<Bereichseintrag>((_, _) => BaueBereichsknopf())
            }
        }
    };

    /// <summary>Ein Posten im Eingang; ein Klick öffnet seinen Bereich.</summary>
    private Control BaueEingangskarte() => new Button
    {
        Theme = Thema("Postenknopf"),
        [!Button.CommandProperty] = new Binding($"DataContext.{nameof(AdminpanelViewModel.OeffneKachelCommand)}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        },
        [!Button.CommandParameterProperty] = new Binding("Bereich"),
        Content = new StackPanel
        {
            Children =
            {
                new TextBlock
                {
                    FontFamily = Schrift("PsFont"),
                    FontSize = 13,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = Pinsel("PsBrushTextPrimary"),
                    TextWrapping = TextWrapping.Wrap,
                    [!TextBlock.TextProperty] = new Binding("Titel")
                },
                new TextBlock
                {
                    FontFamily = Schrift("PsFont"),
                    FontSize = 12.5,
                    Foreground = Pinsel("PsBrushTextQuiet"),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    [!TextBlock.TextProperty] = new Binding("Zeile")
                }
            }
        }
    };
}
