using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Die Dispo-Ansicht auf dem Handy.</summary>
public partial class HandyDispoAnsicht : UserControl
{
    /// <summary>
    /// Layout comes from the paired markup, so named controls exist only after InitializeComponent
    /// runs.
    /// </summary>
    public HandyDispoAnsicht() => InitializeComponent();
    /// <summary>Auf-/ab-Pfeil fuer die Ausklappung.</summary>
    public static readonly IValueConverter Pfeil =
        new FuncValueConverter<bool, string>(offen => offen ? "▲" : "▼");
}
