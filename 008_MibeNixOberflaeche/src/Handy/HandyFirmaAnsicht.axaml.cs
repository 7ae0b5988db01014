using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyFirmaAnsicht : UserControl
{
    /// <summary>
    /// Bindings are compiled against SpeditionViewModel, so DataContext must be that type.
    /// </summary>
    public HandyFirmaAnsicht()
    {
        InitializeComponent();
    }
}
