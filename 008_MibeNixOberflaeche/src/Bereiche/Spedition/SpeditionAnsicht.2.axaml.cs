/*
 * Avalonia user control whose layout comes from its XAML markup.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class SpeditionAnsicht : UserControl
{
    /// <summary>
    /// Builds the XAML-defined content on construction.
    /// </summary>
    public SpeditionAnsicht() => InitializeComponent();
}
