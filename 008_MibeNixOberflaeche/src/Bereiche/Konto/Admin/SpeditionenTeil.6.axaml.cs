/*
 * Avalonia user control code-behind whose only logic is loading its markup-defined layout when
 * constructed.
 */
namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using MibeNix.ViewModels;

/// <summary>
/// Spedition-Auswahl.
/// </summary>
public partial class SpeditionenTeil : UserControl
{
    public SpeditionenTeil()
    {
        // Loads the markup content; named child controls are unavailable before this call.
        InitializeComponent();
    }
}
