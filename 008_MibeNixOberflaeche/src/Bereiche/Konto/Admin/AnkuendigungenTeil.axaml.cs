/*
 * Avalonia user control whose layout comes from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AnkuendigungenTeil : UserControl
{
    public AnkuendigungenTeil()
    {
        InitializeComponent();
    }
}
