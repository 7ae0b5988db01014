/*
 * Loads this control's XAML markup and builds a data template bound to the Auftragskarte type.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using MibeNix.Auftraege;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public partial class AuftraegeAnsicht : UserControl
{
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private static DataTemplate ErstelleAuftragskartenVorlage()
    {
        var vorlage = new DataTemplate();
        // Avalonia uses DataType to apply this template only to Auftragskarte items.
        vorlage.DataType = typeof(Auftragskarte);
        return vorlage;
    }
}
