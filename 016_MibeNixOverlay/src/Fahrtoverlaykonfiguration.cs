/*
 * Builds a settings window for the trip overlay and keeps two previews in step with it: the small
 * preview inside this window and a full-screen placement window opened beside it. Zeige creates
 * the placement window and then the menu, and fills the menu with one clickable row per overlay
 * field and per position. Each click updates the row colours, recomputes the value, redraws both
 * previews from the same fixed sample state, and reports the result through the stored callbacks.
 * The on/off row enables or disables the rest of the menu, and closing the menu also closes the
 * placement window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Overlay;

/// <summary>
/// Die Rollenschrift des Fahrtoverlays – ruhig, mit kurzer Erklärung zu jeder Zeile.
/// Ein Klick schaltet Anzeige, Umfang und Lage, ohne Schaltflächen-Rahmen.
/// </summary>
public partial class Fahrtoverlaykonfiguration : Window
{
    /// <summary>
    /// Frozen brushes shared by every row: rim and fill colour the outer row, and the Haekchen pair
    /// colours the small check box.
    /// </summary>
    private static readonly SolidColorBrush RandRuhig = Brush("#FF1C3543");
    private static readonly SolidColorBrush RandAktiv = Brush("#FF4FB3C7");
    private static readonly SolidColorBrush FlaecheRuhig = Brush("#00000000");
    private static readonly SolidColorBrush FlaecheAktiv = Brush("#134FB3C7");
    private static readonly SolidColorBrush HaekchenRuhig = Brush("#FF3A5568");
    private static readonly SolidColorBrush HaekchenAktiv = Brush("#FF4FD0C4");

    /// <summary>Ein fester Stand nur für deine Übersicht – kein Live-Signal, keine Telemetrie jetzt.</summary>
    private static readonly TelemetrieStand Vorschaustand = new(TelemetrieZustand.FaehrtImSpiel, "Euro Truck Simulator 2", 87)
    {
        Fracht = "Stahlrohre",
        FrachtKg = 18500,
        VonStadt = "Berlin",
        NachStadt = "Hamburg",
        VonFirma = "Stahlwerk Nord",
        NachFirma = "Hafenspedition",
        GeplantKm = 380,
        RestKm = 210,
        RestSekunden = 7200,
        Tempomat = 90,
        TempoLimit = 90,
        Gang = 12,
        SpielMinuten = 2312, // 38:32 Uhr
        LkwMarke = "Volvo",
        LkwName = "FH6",
        Kennzeichen = "F-PS 2026",
        KennzeichenLand = "Deutschland",
        TachoKm = 20286,
        ReichweiteKm = 1240,
        Erloes = 2450,
        FrachtSchaden = 0.03f,
        VerschleissMotor = 0.12f,
        VerschleissFahrgestell = 0.08f,
        VerschleissReifen = 0.05f,
        AnhaengerDran = true,
        AnhaengerVerschleissBekannt = true,
        VerschleissAnhaenger = 0.07f,
        TankLiter = 612,
        TankGroesse = 1400,
    };

    private static SolidColorBrush Brush(string hex)
    {
        // Freezing makes the brush immutable, so one instance can serve every row that uses it.
        var kasten = (SolidColorBrush)new BrushConverter().ConvertFromString(hex)!;
        kasten.Freeze();
        return kasten;
    }

    private readonly List<Feldzeile> _zeilen = new();
    private readonly List<Platzzeile> _lagen = new();
    private Fahrtoverlayplatzierung? _platzierung;
    private Action<bool>? _aufAnGeaendert;
    private Action<int>? _aufGroesseGeaendert;
    private Action<Fahrtoverlayfeld>? _aufFelderGeaendert;
    private Action<Fahrtoverlaylage>? _aufLageGeaendert;
    private bool _an;

    private Fahrtoverlaykonfiguration()
    {
        InitializeComponent();
        // The window is at most 780 units tall and otherwise 40 less than the work area, so it
        // still fits on small screens.
        Height = Math.Min(780, SystemParameters.WorkArea.Height - 40);
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // Forces software rendering for this window's own HWND only.
        if (PresentationSource.FromVisual(this) is System.Windows.Interop.HwndSource quelle)
            quelle.CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
    }

    /// <summary>Die Titelzeile ist der Griff des Fensters.</summary>
    private void AufKopfGezogen(object sender, MouseButtonEventArgs e)
    {
        if (e.ButtonState == MouseButtonState.Pressed)
            DragMove();
    }

    /// <summary>
    /// The placement window must be shown before it can become the menu's Owner, because WPF
    /// rejects an owner that has not been shown yet, so the order of these steps matters.
    /// </summary>
    public static void Zeige(bool an, int groesse, Fahrtoverlayfeld felder, Fahrtoverlaylage lage,
        double relX, double relY,
        Func<nint> sucheSpielfenster, Action<bool> aufAnGeaendert, Action<int> aufGroesseGeaendert,
        Action<Fahrtoverlayfeld> aufFelderGeaendert,
        Action<Fahrtoverlaylage> aufLageGeaendert, Action<double, double> aufPositionGeaendert)
    {
        var platzierung = new Fahrtoverlayplatzierung();
        platzierung.LegeAufBildschirm(sucheSpielfenster);
        platzierung.SetzeSkalierung(Fahrtoverlayregeln.Faktor(groesse));
        platzierung.ZeigeStand(Vorschaustand, felder);
        platzierung.Setze(lage, relX, relY);
        platzierung.PositionGeaendert += aufPositionGeaendert;
        platzierung.Show();

        // The callbacks are stored on the instance, and the click handlers below call them each
        // time the user changes something.
        var menue = new Fahrtoverlaykonfiguration
        {
            _aufAnGeaendert = aufAnGeaendert,
            _aufGroesseGeaendert = aufGroesseGeaendert,
            _aufFelderGeaendert = aufFelderGeaendert,
            _aufLageGeaendert = aufLageGeaendert,
            _platzierung = platzierung,
        };
        // The menu is filled before it is shown, so its rows, the slider and the preview already
        // match the values passed in.
        menue.FuelleAus(an, groesse, felder, lage);
        // Mit dem Besitzer schließt das Menü das Gesicht auch mit.
        menue.Owner = platzierung;
        // Closing the menu in any way, whether by Escape or the close button, also takes the
        // placement window down.
        menue.Closed += (_, _) => platzierung.Close();
        menue.Show();
    }

    private void FuelleAus(bool an, int groesse, Fahrtoverlayfeld felder, Fahrtoverlaylage lage)
    {
        // The slider runs from 70 to 160 with ticks every 5, and its starting value first passes
        // through SaeubereGroesse.
        Groessenriegel.Minimum = 70;
        Groessenriegel.Maximum = 160;
        Groessenriegel.TickFrequency = 5;
        Groessenriegel.Value = Fahrtoverlayregeln.SaeubereGroesse(groesse);
        Groessentext.Text = Fahrtoverlayregeln.Text(groesse);

        // There is one row per entry in Fahrtoverlayfelder.Alle, and a row starts checked when its
        // flag is set in felder.
        foreach (var eintrag in Fahrtoverlayfelder.Alle)
            FuegeZeileHinzu(eintrag.Feld, eintrag.Name, eintrag.Erklaerung, felder.HasFlag(eintrag.Feld));

        foreach (var eintrag in Fahrtoverlaylagen.Alle)
            FuegeLageHinzu(eintrag.Lage, eintrag.Name, eintrag.Erklaerung);
        // This must run after all position rows exist, because it only recolours the entries
        // already in _lagen.
        MarkiereLage(lage);

        Vorschau.SetzeSkalierung(Fahrtoverlayregeln.Faktor(groesse));
        Vorschau.SetzeLage(lage);
        Vorschau.ZeigeStand(Vorschaustand, felder);
        // This comes last so that the enabled state of both panels matches the initial on/off
        // value.
        SetzeAn(an);
    }

    /// <summary>Das Kästchen mit Haken und der Zug daneben – so sehen alle Zeilen gleich aus.</summary>
    private static (Border Zeile, Border Kasten) BaueZeile(string text, string erklaerung)
    {
        // This is the inner 16×16 check box, which the callers store as Haekchen.
        var kasten = new Border
        {
            Width = 16,
            Height = 16,
            Margin = new Thickness(0, 1, 11, 0),
            CornerRadius = new CornerRadius(3),
            BorderThickness = new Thickness(1),
        };
        var zugtext = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI"),
            Foreground = Brush("#FFEEF4F8"),
            Text = text,
        };
        var erklaertext = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 11,
            Margin = new Thickness(0, 2, 0, 0),
            Foreground = Brush("#FF8EA1AD"),
            TextWrapping = TextWrapping.Wrap,
            Text = erklaerung,
        };
        var zug = new StackPanel();
        zug.Children.Add(zugtext);
        zug.Children.Add(erklaertext);

        // Column 0 fits the box and the star column takes the rest, so the explanation wraps
        // inside the remaining width.
        var zeile = new Grid();
        zeile.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        zeile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(kasten, 0);
        Grid.SetColumn(zug, 1);
        zeile.Children.Add(kasten);
        zeile.Children.Add(zug);

        var aeusser = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(12, 9, 12, 9),
            Margin = new Thickness(0, 0, 0, 6),
            Cursor = Cursors.Hand,
            Child = zeile,
        };
        // The outer border is the clickable row and is stored as Kasten; the inner box goes into
        // Haekchen, despite its local name kasten.
        return (aeusser, kasten);
    }

    private void FuegeZeileHinzu(Fahrtoverlayfeld feld, string text, string erklaerung, bool startAktiv)
    {
        var (zeile, kasten) = BaueZeile(text, erklaerung);

        var eintrag = new Feldzeile { Feld = feld, Kasten = zeile, Haekchen = kasten };
        // The handler captures this entry, so each row toggles only its own field.
        zeile.MouseLeftButtonUp += (_, _) => SchalteUm(eintrag);
        // Aktiv and the colours are set together before the row is added, so the two never
        // disagree.
        SetzeZustand(eintrag, startAktiv);
        _zeilen.Add(eintrag);
        Checkliste.Children.Add(zeile);
    }

    private void FuegeLageHinzu(Fahrtoverlaylage lage, string text, string erklaerung)
    {
        var (zeile, kasten) = BaueZeile(text, erklaerung);

        var eintrag = new Platzzeile { Lage = lage, Kasten = zeile, Haekchen = kasten };
        // Position rows hold no state of their own; the current position exists only as colours,
        // which WaehleLage repaints for all rows.
        zeile.MouseLeftButtonUp += (_, _) => WaehleLage(eintrag.Lage);
        _lagen.Add(eintrag);
        Lageliste.Children.Add(zeile);
    }

    private void MarkiereLage(Fahrtoverlaylage lage)
    {
        // Each row whose Lage equals the argument is coloured active and all others calm; with no
        // match, nothing is marked.
        foreach (var eintrag in _lagen)
            FaerbeKasten(eintrag.Kasten, eintrag.Haekchen, eintrag.Lage == lage);
    }

    /// <summary>
    /// This also runs when the user clicks the position that is already selected, so the callback
    /// can fire again with an unchanged value.
    /// </summary>
    private void WaehleLage(Fahrtoverlaylage lage)
    {
        MarkiereLage(lage);
        Vorschau.SetzeLage(lage);
        _platzierung?.SetzeLage(lage);
        _aufLageGeaendert?.Invoke(lage);
    }

    private void SchalteUm(Feldzeile zeile)
    {
        // The flag set is rebuilt from every row rather than just the changed one, so the value
        // reported is always the full selection.
        SetzeZustand(zeile, !zeile.Aktiv);
        var erlaubt = GewaehlteFelder();
        _aufFelderGeaendert!.Invoke(erlaubt);

        // Both previews redraw from the same fixed sample state with the new field set.
        Vorschau.ZeigeStand(Vorschaustand, erlaubt);
        _platzierung?.ZeigeStand(Vorschaustand, erlaubt);
    }

    private static void SetzeZustand(Feldzeile zeile, bool aktiv)
    {
        zeile.Aktiv = aktiv;
        FaerbeKasten(zeile.Kasten, zeile.Haekchen, aktiv);
    }

    private static void FaerbeKasten(Border kasten, Border haekchen, bool aktiv)
    {
        kasten.BorderBrush = aktiv ? RandAktiv : RandRuhig;
        kasten.Background = aktiv ? FlaecheAktiv : FlaecheRuhig;
        haekchen.Background = aktiv ? HaekchenAktiv : Brushes.Transparent;
        haekchen.BorderBrush = aktiv ? HaekchenAktiv : HaekchenRuhig;
    }

    private Fahrtoverlayfeld GewaehlteFelder()
    {
        // Active fields are combined with OR, so rows with flags 1 and 4 give 5, and no active row
        // gives 0.
        Fahrtoverlayfeld erlaubt = 0;
        foreach (var zeile in _zeilen)
            if (zeile.Aktiv) erlaubt |= zeile.Feld;
        return erlaubt;
    }

    private void SetzeAn(bool an)
    {
        _an = an;
        FaerbeKasten(AnZeile, AnHaekchen, an);
        // Disabling these two panels stops input to everything inside them while the overlay is
        // off.
        Feinheiten.IsEnabled = an;
        Rechtsspalte.IsEnabled = an;
    }

    private void AufAnGeklickt(object sender, MouseButtonEventArgs e)
    {
        // The state is flipped first, then the new value is reported.
        SetzeAn(!_an);
        _aufAnGeaendert!.Invoke(_an);
    }

    private void AufGroesseGeaendert(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // The slider delivers a double, which is rounded before SaeubereGroesse: 92.6 becomes 93,
        // and 92.5 rounds to the even 92.
        var groesse = Fahrtoverlayregeln.SaeubereGroesse((int)Math.Round(e.NewValue));
        Groessentext.Text = Fahrtoverlayregeln.Text(groesse);

        Vorschau.SetzeSkalierung(Fahrtoverlayregeln.Faktor(groesse));
        _platzierung?.SetzeSkalierung(Fahrtoverlayregeln.Faktor(groesse));
        _aufGroesseGeaendert?.Invoke(groesse);
    }

    private void AufTasteGedrueckt(object sender, KeyEventArgs e)
    {
        // Escape closes the menu, and the Closed handler then closes the placement window as well.
        if (e.Key == Key.Escape) Close();
    }

    private void AufSchliessenGeklickt(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private sealed class Feldzeile
    {
        /// <summary>
        /// Aktiv is the only record of whether this field is checked; GewaehlteFelder reads it.
        /// </summary>
        public required Fahrtoverlayfeld Feld;
        public required Border Kasten;
        public required Border Haekchen;
        public bool Aktiv;
    }

    private sealed class Platzzeile
    {
        public required Fahrtoverlaylage Lage;
        public required Border Kasten;
        public required Border Haekchen;
    }
}
