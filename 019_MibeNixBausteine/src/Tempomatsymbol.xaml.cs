using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MibeNix.Bausteine;

/// <summary>
/// Das Tempomatsymbol — ein Tacho mit Zeiger, unten offen, und daneben die Zahl.
/// </summary>
public partial class Tempomatsymbol : UserControl
{
    public static readonly DependencyProperty WertProperty = DependencyProperty.Register(
        nameof(Wert), typeof(int), typeof(Tempomatsymbol),
        new PropertyMetadata(0, (d, _) => ((Tempomatsymbol)d).Zeichne()));

    public static readonly DependencyProperty FarbeProperty = DependencyProperty.Register(
        nameof(Farbe), typeof(Brush), typeof(Tempomatsymbol),
        new PropertyMetadata(new SolidColorBrush(Color.FromRgb(69, 217, 107))));

    public static readonly DependencyProperty GroesseProperty = DependencyProperty.Register(
        nameof(Groesse), typeof(double), typeof(Tempomatsymbol),
        new PropertyMetadata(30.0, (d, _) => ((Tempomatsymbol)d).Zeichne()));

    public Tempomatsymbol()
    {
        InitializeComponent();
        Zeichne();
    }

    /// <summary>Die angezeigte Geschwindigkeit.</summary>
    public int Wert
    {
        get => (int)GetValue(WertProperty);
        set => SetValue(WertProperty, value);
    }

    /// <summary>Die Farbe: Strich, Zahl und Zeiger.</summary>
    public Brush Farbe
    {
        get => (Brush)GetValue(FarbeProperty);
        set => SetValue(FarbeProperty, value);
    }

    /// <summary>Die Kantenlänge des Zeichens.</summary>
    public double Groesse
    {
        get => (double)GetValue(GroesseProperty);
        set => SetValue(GroesseProperty, value);
    }

    private void Zeichne()
    {
        if (Zeichen is null) return;
        Zeichen.Width = Groesse;
        Zeichen.Height = Groesse;
        Zahl.FontSize = Groesse * 0.6;
        Zahl.Text = Wert.ToString();
    }
}
