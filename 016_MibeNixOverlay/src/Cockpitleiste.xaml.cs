/*
 * Turns one telemetry snapshot into display data and writes it onto the driver bar. The
 * Cockpitwerte constructor takes a TelemetrieStand, the selected Fahrtoverlayfeld flags and a
 * prepared arrival text. From these it builds a formatted string and a show flag for each field.
 * Cockpitleiste.Zeige copies each pair onto its named XAML element and collapses the elements that
 * should not show. SetzeUnten and SetzeDispotext do not use these values and can run at any time
 * after construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MibeNix.Bausteine;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Overlay;

/// <summary>Die Fahrerleiste am oberen oder unteren Bildschirmrand.</summary>
public partial class Cockpitleiste : UserControl
{
    public Cockpitleiste()
    {
        // The named elements such as Leiste, Schild and Mittenrahmen are only assigned here, so
        // every other method needs the constructor to have finished.
        InitializeComponent();
    }

    /// <summary>Setzt die Leiste an den oberen oder an den unteren Rand.</summary>
    public void SetzeUnten(bool unten)
    {
        // The bar and all three columns get the same alignment, so their contents hug the same
        // screen edge; with unten true all four sit at Bottom.
        var ausrichtung = unten ? VerticalAlignment.Bottom : VerticalAlignment.Top;
        Leiste.VerticalAlignment = ausrichtung;
        Links.VerticalAlignment = ausrichtung;
        Mitte.VerticalAlignment = ausrichtung;
        Rechts.VerticalAlignment = ausrichtung;

        // Die Kante sitzt zum Spiel hin.
        Leiste.BorderThickness = unten ? new Thickness(0, 1, 0, 0) : new Thickness(0, 0, 0, 1);

        // Der Mittenrahmen ist zum Bildschirmrand hin offen.
        Mittenrahmen.BorderThickness = unten ? new Thickness(1, 1, 1, 0) : new Thickness(1, 0, 1, 1);
        // CornerRadius runs top-left, top-right, bottom-right, bottom-left, so the rounded corners
        // always face the game and the flat, borderless side touches the screen edge.
        Mittenrahmen.CornerRadius = unten ? new CornerRadius(16, 16, 0, 0) : new CornerRadius(0, 0, 16, 16);
        // The larger 8 px inner margin faces the game and the smaller 4 px faces the screen edge,
        // mirroring the open side of the frame.
        Mitteninhalt.Margin = unten ? new Thickness(26, 8, 26, 4) : new Thickness(26, 4, 26, 8);
    }

    /// <summary>Zeigt den Hinweis zum laufenden Auftrag und blendet ihn bei leerem Text aus.</summary>
    public void SetzeDispotext(string text)
    {
        Dispotext.Text = text;
        // An empty string collapses the line instead of leaving a blank gap; text must not be
        // null, because reading Length on null throws.
        Dispotext.Visibility = Zeige(text.Length > 0);
    }

    /// <summary>Schreibt die Werte in die Leiste. Die Rückgabe meldet, ob ein Spiel läuft.</summary>
    public bool Zeige(Cockpitwerte werte)
    {
        // Truck name and plate have no show flag in Cockpitwerte; they are hidden here only when
        // their string is empty.
        LkwFeld.Visibility = Zeige(werte.Lkw.Length > 0);
        Lkwtext.Text = werte.Lkw;
        Schild.Visibility = Zeige(werte.Kennzeichen.Length > 0);
        Schild.Kennzeichen = werte.Kennzeichen;
        Schild.Land = werte.Kennzeichenland;

        // Texts are written even when their field is collapsed, so a hidden field keeps the latest
        // formatted value until it shows again.
        TachoFeld.Visibility = Zeige(werte.ZeigeTacho);
        Tachotext.Text = werte.Tacho;
        TankFeld.Visibility = Zeige(werte.ZeigeTank);
        Tanktext.Text = werte.Tank;
        ReichweiteFeld.Visibility = Zeige(werte.ZeigeReichweite);
        Reichweitetext.Text = werte.Reichweite;
        LkwSchadenFeld.Visibility = Zeige(werte.ZeigeLkwSchaden);
        LkwSchadentext.Text = werte.LkwSchaden;
        AnhaengerschadenFeld.Visibility = Zeige(werte.ZeigeAnhaengerschaden);
        Anhaengerschadentext.Text = werte.Anhaengerschaden;

        Gangtext.Text = werte.Gang;
        TempoFeld.Visibility = Zeige(werte.ZeigeTempo);
        Tempotext.Text = werte.Tempo;
        LimitFeld.Visibility = Zeige(werte.ZeigeLimit);
        Limittext.Text = werte.Limit;
        Tempomat.Wert = werte.Tempomat;
        Tempomat.Visibility = Zeige(werte.ZeigeTempomat);
        Spielzeittext.Text = werte.Spielzeit;
        Spielzeittext.Visibility = Zeige(werte.Spielzeit.Length > 0);

        // Collapsing Rechts hides every job field at once, whatever their own flags; the inner
        // flags are still set so they are correct once a job starts.
        Rechts.Visibility = Zeige(werte.Auftrag);
        FrachtFeld.Visibility = Zeige(werte.ZeigeFracht);
        Frachttext.Text = werte.Fracht;
        Gewichttext.Visibility = Zeige(werte.ZeigeGewicht);
        Gewichttext.Text = werte.Gewicht;
        StartFeld.Visibility = Zeige(werte.ZeigeStart);
        Starttext.Text = werte.Start;
        ZielFeld.Visibility = Zeige(werte.ZeigeZiel);
        Zieltext.Text = werte.Ziel;
        RestFeld.Visibility = Zeige(werte.ZeigeRest);
        Resttext.Text = werte.Rest;
        AnkunftFeld.Visibility = Zeige(werte.ZeigeAnkunft);
        Ankunfttext.Text = werte.Ankunft;
        ErloesFeld.Visibility = Zeige(werte.ZeigeErloes);
        Erloestext.Text = werte.Erloes;
        FrachtschadenFeld.Visibility = Zeige(werte.ZeigeFrachtschaden);
        Frachtschadentext.Text = werte.Frachtschaden;

        return werte.Laeuft;
    }

    /// <summary>Eingeblendet oder ganz aus dem Layout genommen.</summary>
    private static Visibility Zeige(bool sichtbar) => sichtbar ? Visibility.Visible : Visibility.Collapsed;
}

/// <summary>Alles, was die Cockpitleiste in einem Takt neu schreibt.</summary>
public sealed class Cockpitwerte
{
    /// <summary>Schreibt die Werte aus dem Telemetriestand, das Kennzeichen kommt bevorzugt aus den Fuhrparkschildern.</summary>
    public Cockpitwerte(TelemetrieStand stand, Fahrtoverlayfeld felder, string ankunft, IReadOnlyList<MibeNix.Contracts.Niederlassungen.Fuhrparkschild>? schilder)
    {
        // Computed first because the damage, speed, limit and cruise-control flags below read
        // Laeuft.
        Laeuft = stand.Zustand != TelemetrieZustand.KeinSpiel;

        // Empty parts are filtered out, so there is no stray space: "Volvo" with an empty name
        // gives "Volvo", and both empty give "".
        Lkw = string.Join(" ", new[] { stand.LkwMarke, stand.LkwName }.Where(teil => teil.Length > 0));

        // Ein Schild aus dem Fuhrpark gewinnt vor dem aus dem Spiel.
        var schild = MibeNix.Contracts.Niederlassungen.Fuhrparkschilder.Fuer(schilder, stand.IstAts, stand.LkwMarke, stand.LkwName);
        // Each value falls back on its own: the game's plate or country is used when no fleet
        // plate was found or that property is null.
        Kennzeichen = schild?.Kennzeichen ?? stand.Kennzeichen;
        Kennzeichenland = schild?.Laenderkuerzel ?? Laenderkennung.Kuerzel(stand.KennzeichenLand, stand.IstAts);

        // Odometer visibility ignores the selected fields and depends only on a positive reading.
        ZeigeTacho = stand.TachoKm > 0;
        Tacho = $"{stand.TachoKm:N0} km";
        ZeigeTank = Hat(felder, Fahrtoverlayfeld.Tank, stand.TankGroesse > 0);
        Tank = $"{stand.TankLiter:N0} / {stand.TankGroesse:N0} l";
        // Range has no flag of its own and shows only when the Tank field is selected.
        ZeigeReichweite = Hat(felder, Fahrtoverlayfeld.Tank, stand.ReichweiteKm > 0);
        Reichweite = $"{stand.ReichweiteKm:N0} km";
        ZeigeLkwSchaden = Hat(felder, Fahrtoverlayfeld.LkwSchaden, Laeuft);
        // P0 multiplies by 100 and rounds, so 0.234 becomes about 23 %, with spacing set by the
        // current culture.
        LkwSchaden = $"{stand.VerschleissAerger:P0}";
        ZeigeAnhaengerschaden = Hat(felder, Fahrtoverlayfeld.Anhaengerschaden, stand.AnhaengerDran && stand.AnhaengerVerschleissBekannt);
        Anhaengerschaden = $"{stand.VerschleissAnhaenger:P0}";

        Gang = Fahrtoverlayregeln.Gang(stand.Gang);
        ZeigeTempo = Hat(felder, Fahrtoverlayfeld.Tempo, Laeuft);
        Tempo = $"{stand.Tempo}";
        // The speed limit ignores the selected fields and shows whenever a game runs with a limit
        // above zero.
        ZeigeLimit = Laeuft && stand.TempoLimit > 0;
        Limit = $"{stand.TempoLimit}";
        ZeigeTempomat = Hat(felder, Fahrtoverlayfeld.Tempomat, Laeuft && stand.Tempomat > 0);
        Tempomat = stand.Tempomat;
        Spielzeit = Fahrtoverlayregeln.Spielzeit(stand.SpielMinuten);

        Auftrag = stand.AufAuftrag;
        // Firma is never a field of its own; it only decides whether the company name is added to
        // start and destination.
        var mitFirma = felder.HasFlag(Fahrtoverlayfeld.Firma);
        ZeigeFracht = Hat(felder, Fahrtoverlayfeld.Fracht, stand.Fracht.Length > 0);
        ZeigeGewicht = Hat(felder, Fahrtoverlayfeld.Tonnage, stand.FrachtTonnen > 0);
        Fracht = stand.Fracht;
        Gewicht = $"{stand.FrachtTonnen:N1} t";
        ZeigeStart = Hat(felder, Fahrtoverlayfeld.Strecke, stand.VonStadt.Length > 0);
        // With stadt "Berlin" and a company "Spedition" this gives "Berlin, Spedition"; an empty
        // company leaves only the city.
        Start = Ort(Stadtanzeige.Name(stand.VonStadt), mitFirma ? stand.VonFirma : "");
        ZeigeZiel = Hat(felder, Fahrtoverlayfeld.Strecke, stand.NachStadt.Length > 0);
        Ziel = Ort(Stadtanzeige.Name(stand.NachStadt), mitFirma ? stand.NachFirma : "");
        // Visibility checks the planned distance, not RestKm, so a remaining distance of 0 km
        // still shows while a job has a plan.
        ZeigeRest = Hat(felder, Fahrtoverlayfeld.Fortschritt, stand.GeplantKm > 0);
        Rest = $"{stand.RestKm:N0} km";
        ZeigeAnkunft = Hat(felder, Fahrtoverlayfeld.Ankunftszeit, ankunft.Length > 0);
        Ankunft = ankunft;
        ZeigeErloes = Hat(felder, Fahrtoverlayfeld.Erloes, stand.Erloes > 0);
        // The currency symbol follows IstAts, dollar for the American game and euro otherwise;
        // 12345 shows as 12,345 or 12.345 depending on culture.
        Erloes = $"{stand.Erloes:N0} {(stand.IstAts ? "$" : "€")}";
        ZeigeFrachtschaden = Hat(felder, Fahrtoverlayfeld.Frachtschaden, stand.FrachtLiegtAuf);
        Frachtschaden = $"{stand.FrachtSchaden:P0}";
    }

    /// <summary>Ob ein Spiel läuft.</summary>
    public bool Laeuft { get; }

    public string Lkw { get; }
    public string Kennzeichen { get; }
    public string Kennzeichenland { get; }

    public bool ZeigeTacho { get; }
    public string Tacho { get; }
    public bool ZeigeTank { get; }
    public string Tank { get; }
    public bool ZeigeReichweite { get; }
    public string Reichweite { get; }
    public bool ZeigeLkwSchaden { get; }
    public string LkwSchaden { get; }
    public bool ZeigeAnhaengerschaden { get; }
    public string Anhaengerschaden { get; }

    public string Gang { get; }
    public bool ZeigeTempo { get; }
    public string Tempo { get; }
    public bool ZeigeLimit { get; }
    public string Limit { get; }
    public bool ZeigeTempomat { get; }
    public int Tempomat { get; }
    public string Spielzeit { get; }

    /// <summary>
    /// Cockpitleiste.Zeige reads this to show or collapse the whole right-hand job column.
    /// </summary>
    public bool Auftrag { get; }
    public bool ZeigeFracht { get; }
    public string Fracht { get; }
    public bool ZeigeGewicht { get; }
    public string Gewicht { get; }
    public bool ZeigeStart { get; }
    public string Start { get; }
    public bool ZeigeZiel { get; }
    public string Ziel { get; }
    public bool ZeigeRest { get; }
    public string Rest { get; }
    public bool ZeigeAnkunft { get; }
    public string Ankunft { get; }
    public bool ZeigeErloes { get; }
    public string Erloes { get; }
    public bool ZeigeFrachtschaden { get; }
    public string Frachtschaden { get; }

    /// <summary>Die Stadt, mit der Firma dahinter, wenn eine da ist.</summary>
    private static string Ort(string stadt, string firma) => firma.Length > 0 ? stadt + ", " + firma : stadt;

    /// <summary>Das Feld ist gewählt und hat Daten.</summary>
    private static bool Hat(Fahrtoverlayfeld felder, Fahrtoverlayfeld einzelnes, bool hatDaten) => felder.HasFlag(einzelnes) && hatDaten;
}
