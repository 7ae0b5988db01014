/*
 * Code-behind for ApiZugangView; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace MibeNix.Spedition;

public partial class ApiZugangView : UserControl
{
    public ApiZugangView()
    {
        InitializeComponent();
    }
}
