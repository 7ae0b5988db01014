/*
 * Avalonia user control with no logic beyond loading its AXAML layout.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class StatistikAnsicht : UserControl
{
    public StatistikAnsicht()
    {
        InitializeComponent();
    }
}
