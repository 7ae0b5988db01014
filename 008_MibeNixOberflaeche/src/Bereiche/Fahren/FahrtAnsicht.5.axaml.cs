using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Fahren
{
    public partial class FahrtAnsicht : UserControl
    {
        /// <summary>
        /// Code-behind for the tank panel; all values come from bindings in the XAML.
        /// </summary>
        public FahrtAnsicht()
        {
            // Loads the XAML layout; without it the panel stays empty.
            InitializeComponent();
        }
    }
}
