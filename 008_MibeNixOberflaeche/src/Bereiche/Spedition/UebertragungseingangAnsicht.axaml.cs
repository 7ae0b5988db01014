using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class UebertragungseingangAnsicht : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; all state and commands come from
    /// UebertragungViewModel.
    /// </summary>
    public UebertragungseingangAnsicht()
    {
        InitializeComponent();
    }
}
