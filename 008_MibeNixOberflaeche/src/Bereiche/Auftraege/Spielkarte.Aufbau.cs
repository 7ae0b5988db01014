using System;
using Avalonia.Controls;
using MibeNix.Oberflaeche.Bereiche.Fahren;
using MibeNix.Services;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public partial class Spielkarte : UserControl
{
    private Kartenflaeche Flaeche = null!;
    private Grid Buehne = null!;
    private StackPanel Zoom = null!;
    private Border Blatt = null!;
    private TextBlock Nichtda = null!;
    private TextBlock Zustandszeile = null!;
    private Button Klapper = null!;
    private Border Trenner = null!;
    private StackPanel Daten = null!;
    private Border Sperre = null!;
    private TextBlock Sperrhinweis = null!;
    private Button ZumShop = null!;
    private TextBlock Meldung = null!;

    /// <summary>Baut die Oberfläche und holt die benannten Teile aus ihrem Namensraum.</summary>
    private void InitializeComponent()
    {
        BaueOberflaeche(new Bauort(this), this);
        Flaeche = this.Get<Kartenflaeche>(nameof(Flaeche));
        Buehne = this.Get<Grid>(nameof(Buehne));
        Zoom = this.Get<StackPanel>(nameof(Zoom));
        Blatt = this.Get<Border>(nameof(Blatt));
        Nichtda = this.Get<TextBlock>(nameof(Nichtda));
        Zustandszeile = this.Get<TextBlock>(nameof(Zustandszeile));
        Klapper = this.Get<Button>(nameof(Klapper));
        Trenner = this.Get<Border>(nameof(Trenner));
        Daten = this.Get<StackPanel>(nameof(Daten));
        Sperre = this.Get<Border>(nameof(Sperre));
        Sperrhinweis = this.Get<TextBlock>(nameof(Sperrhinweis));
        ZumShop = this.Get<Button>(nameof(ZumShop));
        Meldung = this.Get<TextBlock>(nameof(Meldung));
    }

    /// <summary>Nur Orte mit Namen kommen als Stadt auf die Karte.</summary>
    private static bool HatNamen(Spielort ort) => !string.IsNullOrWhiteSpace(ort.Name);

    /// <summary>Die Vorlagen, die der Bau der Oberfläche aus der Karte nimmt.</summary>
    private static class XamlClosure_5
    {
        private static Spielkarte Karte(IServiceProvider dienste) => (Spielkarte)dienste.GetService(typeof(Spielkarte))!;

        public static object BaueZoomknopfthema(IServiceProvider dienste) => Karte(dienste).KartenknopfThema();

        public static object BaueMesswertleiste(IServiceProvider dienste) => EinzeiligesPanel().Build()!;

        public static object BaueMesswert(IServiceProvider dienste) => Karte(dienste).AnzeigeVorlage().Build(null)!;
    }
}
