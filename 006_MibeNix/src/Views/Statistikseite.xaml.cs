namespace MibeNix.Views;

/// <summary>Die Statistikseite, die Ansicht von <see cref="MibeNix.Statistik.StatistikViewModel"/>.</summary>
public partial class Statistikseite : System.Windows.Controls.UserControl
{
    public Statistikseite()
    {
        InitializeComponent();
    }
}
