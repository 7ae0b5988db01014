using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Farbenwahl: ein Knopf zeigt die gewählte Farbe, auf einen Klick klappen Regler für Farbton,
/// Sättigung und Helligkeit, die Hex-Anzeige und die Fertigfarben auf.
/// </summary>
public sealed class Farbwaehler : UserControl
{
    public static readonly StyledProperty<string> FarbeProperty =
        AvaloniaProperty.Register<Farbwaehler, string>(nameof(Farbe), "#C8C8C8", defaultBindingMode: BindingMode.TwoWay);

    private static readonly string[] Fertigfarben =
    [
        "#32C8C8", "#4ADE80", "#FFD93D", "#F0A030", "#F05A5A", "#E060C0",
        "#8A7BFF", "#5B8DEF", "#3ECFCF", "#9AE66E", "#C8C8C8", "#7A8A96",
    ];

    private readonly Border _anzeige = new() { Width = 36, Height = 22, CornerRadius = new CornerRadius(4), BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Color.FromArgb(0x55, 0, 0, 0)) };
    private readonly Slider _ton = Regler(360);
    private readonly Slider _saettigung = Regler(1);
    private readonly Slider _helligkeit = Regler(1);
    private readonly TextBlock _hexanzeige = new() { Margin = new Thickness(0, 8, 0, 0) };

    // Solange die Regler von hier aus gesetzt werden, soll nichts zurückgemeldet werden.
    private bool _stellt;

    public Farbwaehler()
    {
        var vorschlaege = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        foreach (var hex in Fertigfarben)
        {
            var vorschlag = new Button { Width = 18, Height = 18, Margin = new Thickness(2), Padding = new Thickness(0), Background = new SolidColorBrush(Color.Parse(hex)) };
            vorschlag.Click += (_, _) => Farbe = hex;
            vorschlaege.Children.Add(vorschlag);
        }
        foreach (var regler in new[] { _ton, _saettigung, _helligkeit })
        {
            regler.PropertyChanged += (_, e) => { if (e.Property == RangeBase.ValueProperty) AusReglern(); };
        }
        Content = new Button
        {
            Padding = new Thickness(0),
            Content = _anzeige,
            Flyout = new Flyout { Content = new StackPanel { Width = 220, Children = { _ton, _saettigung, _helligkeit, _hexanzeige, vorschlaege } } },
        };
        Zeige(Farbe);
    }

    public string Farbe { get => GetValue(FarbeProperty); set => SetValue(FarbeProperty, value); }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs wechsel)
    {
        base.OnPropertyChanged(wechsel);
        if (wechsel.Property == FarbeProperty && !_stellt)
        {
            Zeige(Farbe);
        }
    }

    /// <summary>Stellt die Regler auf eine Farbe von außen; Unlesbares gibt Grau.</summary>
    private void Zeige(string? hex)
    {
        var farbe = Xpfarben.Hex(hex) ?? Color.Parse("#C8C8C8");
        var hsv = farbe.ToHsv();
        _stellt = true;
        try
        {
            _ton.Value = hsv.H;
            _saettigung.Value = hsv.S;
            _helligkeit.Value = hsv.V;
        }
        finally { _stellt = false; }
        Male(farbe);
    }

    /// <summary>Meldet die Farbe der Regler; der Farbton bleibt stehen, auch wenn Grau gewählt ist.</summary>
    private void AusReglern()
    {
        if (_stellt) return;
        var farbe = HsvColor.FromHsv(_ton.Value, _saettigung.Value, _helligkeit.Value).ToRgb();
        Male(farbe);
        _stellt = true;
        try { Farbe = Schreib(farbe); }
        finally { _stellt = false; }
    }

    private void Male(Color farbe)
    {
        _anzeige.Background = new SolidColorBrush(farbe);
        _hexanzeige.Text = Schreib(farbe);
    }

    /// <summary>Ohne Alpha, immer sechsstellig und groß.</summary>
    private static string Schreib(Color farbe) =>
        string.Create(CultureInfo.InvariantCulture, $"#{farbe.R:X2}{farbe.G:X2}{farbe.B:X2}");

    private static Slider Regler(double hoechst) => new() { Minimum = 0, Maximum = hoechst };
}
