/*
 * Code-behind for an Avalonia user control whose layout comes from its markup.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Fahren
{
    public partial class Tankkachel : UserControl
    {
        public Tankkachel()
        {
            // Builds the controls declared in the markup; must run before they are used.
            InitializeComponent();
        }
    }
}
