/*
 * Avalonia user control whose constructor loads the layout declared in its markup.
 */
using MibeNix.Oberflaeche.Bausteine;
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Spedition
{
    public partial class WartungAnsicht : UserControl
    {
        public WartungAnsicht()
        {
            // Builds the control's visual tree from the markup before the control is used.
            InitializeComponent();
        }
    }
}
