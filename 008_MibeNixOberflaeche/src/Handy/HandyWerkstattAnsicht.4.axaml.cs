/*
 * Avalonia user control whose layout comes entirely from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Handy;

/// Die Handy-Werkstatt — Wartungsfenster.
public partial class HandyWerkstattAnsicht : UserControl
{
    public HandyWerkstattAnsicht()
    {
        // Without this call the markup is never applied and the control shows nothing.
        AvaloniaXamlLoader.Load(this);
    }
}
