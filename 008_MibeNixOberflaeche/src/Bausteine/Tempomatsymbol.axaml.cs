using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Das Tempomatsymbol — ein Tacho mit Zeiger, unten offen, und daneben
/// die Zahl.
///
/// Zeichen und Zahl werden zusammen aus derselben Größe eingestellt.
/// </summary>
public partial class Tempomatsymbol : UserControl
{
    /// <summary>
    /// Changing Wert redraws the number through the class handler registered in the static
    /// constructor.
    /// </summary>
    public static readonly StyledProperty<int> WertProperty =
        AvaloniaProperty.Register<Tempomatsymbol, int>(nameof(Wert), 0);

    public static readonly StyledProperty<IBrush> FarbeProperty =
        AvaloniaProperty.Register<Tempomatsymbol, IBrush>(
            nameof(Farbe), new ImmutableSolidColorBrush(Color.FromRgb(69, 217, 107)));

    public static readonly StyledProperty<double> GroesseProperty =
        AvaloniaProperty.Register<Tempomatsymbol, double>(nameof(Groesse), 30);

    public Tempomatsymbol()
    {
        InitializeComponent();
        // Runs once here because the change handlers fire only when a value changes, so the
        // defaults Wert 0 and Groesse 30 would otherwise never be applied.
        Zeichne();
    }

    /// <summary>Die angezeigte Geschwindigkeit.</summary>
    public int Wert
    {
        get => GetValue(WertProperty);
        set => SetValue(WertProperty, value);
    }

    /// <summary>Die Farbe: Strich, Zahl und Zeiger.</summary>
    public IBrush Farbe
    {
        get => GetValue(FarbeProperty);
        set => SetValue(FarbeProperty, value);
    }

    /// <summary>Die Kantenlänge des Zeichens.</summary>
    public double Groesse
    {
        get => GetValue(GroesseProperty);
        set => SetValue(GroesseProperty, value);
    }

    static Tempomatsymbol()
    {
        WertProperty.Changed.AddClassHandler<Tempomatsymbol>(
            (symbol, _) => symbol.Zeichne());
        // Farbe needs no handler; the XAML binds every stroke, fill and the number to it directly.
        GroesseProperty.Changed.AddClassHandler<Tempomatsymbol>(
            (symbol, _) => symbol.Zeichne());
    }

    /// <summary>
    /// Stellt die Größe des Zeichens, die Schriftgröße und den Text der Zahl ein.
    /// </summary>
    private void Zeichne()
    {
        Zeichen.Width  = Groesse;
        Zeichen.Height = Groesse;
        // The number's font is sized at six tenths of the sign's edge, so the default 30 gives a
        // font size of 18.
        Zahl.FontSize  = Groesse * 0.6;
        Zahl.Text      = Wert.ToString();
    }
}
