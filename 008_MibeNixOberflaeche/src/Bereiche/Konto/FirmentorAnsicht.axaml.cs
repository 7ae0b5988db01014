/*
 * Avalonia user control whose constructor only loads its markup-defined layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Konto
{
    public partial class FirmentorAnsicht : UserControl
    {
        public FirmentorAnsicht()
        {
            InitializeComponent();
        }
    }
}
