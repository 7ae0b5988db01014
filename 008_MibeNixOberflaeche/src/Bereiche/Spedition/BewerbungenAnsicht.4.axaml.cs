/*
 * Code-behind that loads the control's XAML layout when it is constructed.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class BewerbungenAnsicht : UserControl
{
    public BewerbungenAnsicht()
    {
        InitializeComponent();
    }
}
