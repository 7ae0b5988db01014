/*
 * Avalonia user control whose code only loads the layout declared in its markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace MibeNix.Oberflaeche.Bereiche.Spedition
{
    public partial class WartungAnsicht : UserControl
    {
        public WartungAnsicht()
        {
            // Builds the controls from the paired markup; without this the view renders empty.
            InitializeComponent();
        }
    }
}
