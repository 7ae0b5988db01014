/*
 * Avalonia user control whose content comes from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
/// Allgemeine Ansicht der Handy-Werkstatt.
/// </summary>
public partial class HandyWerkstattAnsicht : UserControl
{
    public HandyWerkstattAnsicht()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loads that markup into this instance at runtime, so child controls exist after construction.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
