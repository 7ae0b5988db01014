using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
/// Code-behind für HandyFinanzenAnsicht.axaml
/// </summary>
public partial class HandyFinanzenAnsicht : UserControl
{
    /// <summary>
    /// The constructor only loads the layout; the data context comes from the surrounding
    /// container.
    /// </summary>
    public HandyFinanzenAnsicht()
    {
        InitializeComponent();
    }
}
