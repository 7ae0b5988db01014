/*
 * Window built from its XAML markup; FahrtView and FahrtKachelnView move their content into its
 * Inhalt element.
 */
using System.Windows;

namespace MibeNix.Fahrt;

public partial class Fahrtfenster : Window
{
    public Fahrtfenster()
    {
        InitializeComponent();
    }
}
