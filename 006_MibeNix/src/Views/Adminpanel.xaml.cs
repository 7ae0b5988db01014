/*
 * Window that binds to itself, exposing its view model as Modell and a width flag Breit; loading
 * the window starts the model's async initialization, and closing it calls Beende.
 */
using MibeNix.ViewModels;
using System.Windows;
namespace MibeNix.Views;
public partial class Adminpanel : Window
{
    public bool Breit
    {
        get => (bool)GetValue(BreitProperty);
        set => SetValue(BreitProperty, value);
    }
    public static readonly DependencyProperty BreitProperty = DependencyProperty.Register(nameof(Breit), typeof(bool), typeof(Adminpanel), new PropertyMetadata(true));
    public AdminpanelViewModel Modell
    {
        get;
    }
    public Adminpanel(AdminpanelViewModel modell)
    {
        Modell = modell;
        InitializeComponent();
        DataContext = this;
        Loaded += async (_, _) => await modell.InitializeAsync();
        Closed += (_, _) => modell.Beende();
        // Breit starts true and is reset on each size change, so a width of 1099 gives false and
        // 1100 gives true.
        SizeChanged += (_, e) => Breit = e.NewSize.Width >= 1100;
    }
}
