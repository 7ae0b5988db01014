/*
 * Fills the cockpit card from one snapshot of values. Each text element gets its string and each
 * row its visibility flag, and hidden rows are collapsed so they take no space. A separate
 * dispatch text is shown only when it is non-empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace MibeNix.Overlay;

public partial class Cockpitkarte : UserControl
{
    public Cockpitkarte()
    {
        InitializeComponent();
    }

    /// <summary>
    /// An empty string collapses the dispatch line instead of leaving a blank row.
    /// </summary>
    public void SetzeDispotext(string text)
    {
        Dispotext.Text = text;
        Dispotext.Visibility = Zeige(text.Length > 0);
    }

    // Liefert, ob das Spiel läuft.
    public bool Zeige(Cockpitwerte werte)
    {
        // Every element is overwritten on each call, so nothing from the previous snapshot
        // lingers; the returned running flag is left to the caller to act on.
        Gangtext.Text = werte.Gang;
        TempoFeld.Visibility = Zeige(werte.ZeigeTempo);
        Tempotext.Text = werte.Tempo;
        // The plate only appears when there is plate text; its country is set along with it.
        Schild.Visibility = Zeige(werte.Kennzeichen.Length > 0);
        Schild.Kennzeichen = werte.Kennzeichen;
        Schild.Land = werte.Kennzeichenland;
        LimitFeld.Visibility = Zeige(werte.ZeigeLimit);
        Limittext.Text = werte.Limit;
        Tempomat.Wert = werte.Tempomat;
        Tempomat.Visibility = Zeige(werte.ZeigeTempomat);
        Spielzeittext.Text = werte.Spielzeit;
        Spielzeittext.Visibility = Zeige(werte.Spielzeit.Length > 0);
        Lkwtext.Visibility = Zeige(werte.Lkw.Length > 0);
        Lkwtext.Text = werte.Lkw;
        TachoZeile.Visibility = Zeige(werte.ZeigeTacho);
        Tachotext.Text = werte.Tacho;
        TankZeile.Visibility = Zeige(werte.ZeigeTank);
        Tanktext.Text = werte.Tank;
        ReichweiteZeile.Visibility = Zeige(werte.ZeigeReichweite);
        Reichweitetext.Text = werte.Reichweite;
        LkwSchadenZeile.Visibility = Zeige(werte.ZeigeLkwSchaden);
        LkwSchadentext.Text = werte.LkwSchaden;
        AnhaengerschadenZeile.Visibility = Zeige(werte.ZeigeAnhaengerschaden);
        Anhaengerschadentext.Text = werte.Anhaengerschaden;
        // The job section has its own flag on top of the per-row flags for freight, weight, start,
        // destination and the rest.
        Auftragsteil.Visibility = Zeige(werte.Auftrag);
        FrachtZeile.Visibility = Zeige(werte.ZeigeFracht);
        Frachttext.Text = werte.Fracht;
        Gewichttext.Visibility = Zeige(werte.ZeigeGewicht);
        Gewichttext.Text = werte.Gewicht;
        StartZeile.Visibility = Zeige(werte.ZeigeStart);
        Starttext.Text = werte.Start;
        ZielZeile.Visibility = Zeige(werte.ZeigeZiel);
        Zieltext.Text = werte.Ziel;
        RestZeile.Visibility = Zeige(werte.ZeigeRest);
        Resttext.Text = werte.Rest;
        AnkunftZeile.Visibility = Zeige(werte.ZeigeAnkunft);
        Ankunfttext.Text = werte.Ankunft;
        ErloesZeile.Visibility = Zeige(werte.ZeigeErloes);
        Erloestext.Text = werte.Erloes;
        FrachtschadenZeile.Visibility = Zeige(werte.ZeigeFrachtschaden);
        Frachtschadentext.Text = werte.Frachtschaden;
        return werte.Laeuft;
    }

    /// <summary>
    /// Uses Collapsed rather than Hidden, so hidden rows give up their layout space and the card
    /// shrinks with them.
    /// </summary>
    private static Visibility Zeige(bool sichtbar) => sichtbar ? Visibility.Visible : Visibility.Collapsed;
}
