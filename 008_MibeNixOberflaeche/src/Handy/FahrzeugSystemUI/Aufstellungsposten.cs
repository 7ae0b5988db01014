using Avalonia;
using Avalonia.Controls;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Oberflaeche.Handy.FahrzeugSystemUI;

/// <summary>Ein Posten der Aufstellung eines Werkstattauftrags: Name und Dauer links, Kosten rechts.</summary>
public sealed class Aufstellungsposten : UserControl
{
    public static readonly StyledProperty<Werkstattposten?> PostenProperty =
        AvaloniaProperty.Register<Aufstellungsposten, Werkstattposten?>(nameof(Posten));

    public Werkstattposten? Posten
    {
        get => GetValue(PostenProperty);
        set => SetValue(PostenProperty, value);
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs aenderung)
    {
        base.OnPropertyChanged(aenderung);
        if (aenderung.Property != PostenProperty) return;
        if (Posten is not { } posten) { Content = null; return; }
        var name = new TextBlock { Text = posten.Name + " · " + posten.Stundentext, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        var kosten = new TextBlock { Text = posten.Kostentext, Margin = new Thickness(10, 0, 0, 0) };
        Grid.SetColumn(kosten, 1);
        Content = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 2, 0, 2), Children = { name, kosten } };
    }
}
