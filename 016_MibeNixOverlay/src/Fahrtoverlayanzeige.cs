using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Overlay;

/// <summary>Die Fahrtanzeige im Spiel: als Leiste an einem Rand, sonst als Karte; gezogen wird sie mit der linken Maustaste.</summary>
public sealed class Fahrtoverlayanzeige : ContentControl
{
    private readonly Cockpitkarte _karte = new();
    private readonly Cockpitleiste _leiste = new();

    /// <summary>Die linke Maustaste wurde auf der Anzeige gedrückt.</summary>
    public event MouseButtonEventHandler? ZiehenAngefordert;

    public Fahrtoverlayanzeige()
    {
        Content = _karte;
        MouseLeftButtonDown += (sender, e) => ZiehenAngefordert?.Invoke(sender, e);
    }

    public void SetzeLage(Fahrtoverlaylage lage)
    {
        _leiste.SetzeUnten(lage == Fahrtoverlaylage.LeisteUnten);
        Content = lage.IstLeiste() ? _leiste : _karte;
    }

    public void SetzeSkalierung(double faktor) => LayoutTransform = new ScaleTransform(faktor, faktor);

    /// <summary>Schreibt den Stand in Karte und Leiste; liefert, ob ein Spiel läuft.</summary>
    public bool ZeigeStand(TelemetrieStand stand, Fahrtoverlayfeld felder, string ankunft = "", IReadOnlyList<MibeNix.Contracts.Niederlassungen.Fuhrparkschild>? schilder = null)
    {
        var werte = new Cockpitwerte(stand, felder, ankunft, schilder);
        _leiste.Zeige(werte);
        return _karte.Zeige(werte);
    }

    public void SetzeDispotext(string text)
    {
        _karte.SetzeDispotext(text);
        _leiste.SetzeDispotext(text);
    }
}
