/*
 * Window that hands its content host to callers through Fahrtinhalt.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class Fahrtfenster : Window
{
    public Fahrtfenster()
    {
        InitializeComponent();
    }

    public ContentControl Fahrtinhalt => Inhalt;
}
