using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using MibeNix.Contracts.Companies;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Views;

/// <summary>
/// Was der Aufbau in Adventskalenderfenster.Oberflaeche nennt: die benannten Teile, die Vorlagen der Türen,
/// die Klicks und den Einstieg mit dem Kalender.
/// </summary>
public partial class Adventskalenderfenster
{
    internal Canvas Buehne = null!, Himmel = null!, Funkenflaeche = null!;
    internal Avalonia.Controls.Shapes.Path StrasseRand = null!, StrasseAsphalt = null!, StrasseLinie = null!;
    internal ItemsControl Tuerliste = null!;
    internal Viewbox Lkw = null!;
    internal Panel Rad1 = null!, Rad2 = null!, Rad3 = null!, Schleier = null!, Gbild = null!;
    internal Border Gkarte = null!;
    internal Image Kiste = null!;

    public Adventskalenderfenster(AdventskalenderViewModel kalender) : this()
    {
        DataContext = kalender;
        OberflaecheAufbauen(new Fensterdienst(this), this);
        InitializeComponent(false);
        // Die Straße, auf der die Türen stehen: derselbe Weg, nach dem Adventsstrasse sie aufreiht.
        foreach (var strasse in new[] { StrasseRand, StrasseAsphalt, StrasseLinie })
            strasse.Data = Geometry.Parse(Adventsstrasse.Weg);
        KeyDown += AufTaste;
    }

    private void AufSchliessen(object? sender, RoutedEventArgs e) => Close();

    /// <summary>Escape schließt erst das offene Geschenk, dann das Fenster.</summary>
    private void AufTaste(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape) return;
        if (DataContext is AdventskalenderViewModel { GeschenkOffen: true } kalender)
            kalender.SchliesseGeschenkCommand.Execute(null);
        else
            Close();
        e.Handled = true;
    }

    private void AufTuer(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { DataContext: Adventstuer tuer } && DataContext is AdventskalenderViewModel kalender)
            kalender.KlickeTuerCommand.Execute(tuer);
    }

    /// <summary>Reicht das Fenster an die Vorlagen weiter, die seine Türen bauen.</summary>
    private sealed class Fensterdienst(Adventskalenderfenster fenster) : IServiceProvider
    {
        public object? GetService(Type art) => art.IsInstanceOfType(fenster) ? fenster : null;
    }

    /// <summary>Die Vorlagen des Aufbaus: Türrahmen, Kalenderfläche und eine Tür.</summary>
    private static class Vorlagen
    {
        public static object BaueTuerrahmen(IServiceProvider dienste) => TuerRahmenVorlage.Build(null!)!.Result;

        public static object BaueKalenderflaeche(IServiceProvider dienste) => KalenderFlaeche.Build()!;

        public static object BaueTuer(IServiceProvider dienste) =>
            ((Adventskalenderfenster)dienste.GetService(typeof(Adventskalenderfenster))!).BaueTuer();
    }
}

/// <summary>Das Zeichen eines Türchens: ein Kreis im Akzent, darin der Anfangsbuchstabe der Art.</summary>
public sealed class Adventssymbol : Control
{
    public static readonly StyledProperty<Adventsart> ArtProperty =
        AvaloniaProperty.Register<Adventssymbol, Adventsart>(nameof(Art));

    static Adventssymbol() => AffectsRender<Adventssymbol>(ArtProperty);

    public Adventsart Art { get => GetValue(ArtProperty); set => SetValue(ArtProperty, value); }

    public override void Render(DrawingContext kontext)
    {
        double seite = Math.Min(Bounds.Width, Bounds.Height);
        if (seite <= 0)
            return;
        IBrush pinsel = this.FindResource("PsBrushAccent") as IBrush ?? Brushes.Cyan;
        Point mitte = new(Bounds.Width / 2, Bounds.Height / 2);
        kontext.DrawEllipse(null, new Pen(pinsel, 2), mitte, seite / 2 - 1, seite / 2 - 1);
        FormattedText zeichen = new(Art.ToString()[..1], System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, Typeface.Default, seite / 2, pinsel);
        kontext.DrawText(zeichen, new Point(mitte.X - zeichen.Width / 2, mitte.Y - zeichen.Height / 2));
    }
}
