namespace MibeNix.Oberflaeche.Bausteine;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

// Der Rahmen um ein Firmenlogo: ohne Rahmenkennung liegt das Logo frei, mit ihr bekommt es einen
// Ring in der Akzentfarbe. "Groesse" ist die Kantenlänge des Logos.
public sealed class Logorahmen : Border
{
    public static readonly StyledProperty<double> GroesseProperty = AvaloniaProperty.Register<Logorahmen, double>(nameof(Groesse), 24d);

    public static readonly StyledProperty<string> RahmenProperty = AvaloniaProperty.Register<Logorahmen, string>(nameof(Rahmen), "");

    public double Groesse { get => GetValue(GroesseProperty); set => SetValue(GroesseProperty, value); }

    public string Rahmen { get => GetValue(RahmenProperty); set => SetValue(RahmenProperty, value); }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs wechsel)
    {
        base.OnPropertyChanged(wechsel);
        if (wechsel.Property != GroesseProperty && wechsel.Property != RahmenProperty)
        {
            return;
        }

        var mitRahmen = !string.IsNullOrEmpty(Rahmen) && Rahmen != "keiner";
        var ring = mitRahmen ? 2d : 0d;
        BorderThickness = new Thickness(ring);
        Padding = new Thickness(ring);
        CornerRadius = new CornerRadius((Groesse + 2 * ring) / 4);
        BorderBrush = mitRahmen && this.TryFindResource("PsBrushAccentBright", out var pinsel) ? pinsel as IBrush : null;
    }
}
