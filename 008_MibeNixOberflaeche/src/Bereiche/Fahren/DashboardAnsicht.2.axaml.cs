/*
 * Dashboard view that loads its markup, then binds ManuelleDetailsWinListe and
 * StundenStatistikListe to WindeStandTabelle and StatistikAdapter of the shared
 * Program.VerwaltungsModell.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using MibeNix.Oberflaeche;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class DashboardAnsicht : UserControl
{
    public DashboardAnsicht()
    {
        AvaloniaXamlLoader.Load(this);

        ManuelleDetailsWinListe.ItemsSource = Program.VerwaltungsModell.WindeStandTabelle;
        StundenStatistikListe.ItemsSource = Program.VerwaltungsModell.StatistikAdapter;
    }
}
