using MibeNix.ViewModels;

namespace MibeNix.Views;

public partial class Adventskalenderfenster : System.Windows.Window
{
    public Adventskalenderfenster(AdventskalenderViewModel modell)
    {
        InitializeComponent();
        DataContext = modell;
    }
}
