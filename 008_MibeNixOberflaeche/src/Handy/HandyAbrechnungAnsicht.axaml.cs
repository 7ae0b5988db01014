/*
 * Avalonia user control whose constructor only loads its markup layout.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy
{
    public partial class HandyAbrechnungAnsicht : UserControl
    {
        public HandyAbrechnungAnsicht()
        {
            // Named controls from the markup exist only after this call.
            InitializeComponent();
        }
    }
}
