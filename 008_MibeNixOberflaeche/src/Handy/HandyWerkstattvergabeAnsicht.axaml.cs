using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
/// Handy-Werkstattvergabe als eigenes UserControl. Der Code-behind ist bewusst
/// leer: das UserControl bekommt seinen WerkstattvergabeViewModel von außen
/// zugewiesen und der Rest erledigt das Binding im AXAML.
/// </summary>
public partial class HandyWerkstattvergabeAnsicht : UserControl
{
    /// <summary>
    /// InitializeComponent loads the AXAML; its compiled bindings cast DataContext to
    /// WerkstattvergabeViewModel, so the assigned DataContext must be that type.
    /// </summary>
    public HandyWerkstattvergabeAnsicht() => InitializeComponent();
}
