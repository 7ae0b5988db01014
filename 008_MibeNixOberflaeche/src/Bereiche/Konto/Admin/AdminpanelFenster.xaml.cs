/*
 * Builds the admin panel window: it takes its view model from the application's service provider,
 * makes it the data context and reloads its data once the window opens. It also builds a section
 * group in code, with a label above an item list.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Styling;
using Microsoft.Extensions.DependencyInjection;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AdminpanelFenster : Window
{
    private readonly MibeNix.ViewModels.AdminpanelModell _modell;

    public AdminpanelFenster()
    {
        InitializeComponent();
        // The provider must be set before this window is created, and GetRequiredService throws if
        // the model is not registered.
        _modell = Program.Dienste!.GetRequiredService<MibeNix.ViewModels.AdminpanelModell>();
        DataContext = _modell;
        // The reload starts when the window opens rather than in the constructor, so the window is
        // shown without waiting for it.
        Opened += async (_, _) => await _modell.AlleReloadsAsync();
    }

    private Control BaueBereichsgruppe()
    {
        var gruppe = new StackPanel();

        var titel = new TextBlock
        {
            Theme = this.FindResource("PsLabel") as ControlTheme,
            FontSize = 11,
            Margin = new Thickness(10, 12, 10, 4),
        };
        // This binding has no source, so it resolves against the inherited data context, which
        // must expose Titel and Eintraege.
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
        gruppe.Children.Add(titel);

        // Each item in Eintraege gets its own new control from BaueBereichseintrag.
        var eintraege = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<MibeNix.ViewModels.Bereichseintrag>((_, _) => BaueBereichseintrag()),
        };
        eintraege.Bind(ItemsControl.ItemsSourceProperty, new Binding("Eintraege"));
        gruppe.Children.Add(eintraege);

        return gruppe;
    }
}
