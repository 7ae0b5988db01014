/*
 * An Avalonia control that shows drivers live on a game map and places a side sheet next to the
 * tracked driver. A shared static map service is captured by StarteAsync. StarteAsync runs when
 * IstAktiv becomes true or when the control loads while already active. ZeichneAsync then builds
 * the map layers for the current game and view and draws the route between two towns. Driver and
 * trailer drawing is batched through dispatcher posts into ZeichneFahrer, which also refreshes the
 * side sheet. A non-empty Sperrtext blurs and disables the map and clears all drivers from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Telemetrie;
using Avalonia.Interactivity;
using MibeNix.Services;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

/// <summary>
/// Die Karte mit Blatt: zeigt live, wo die Fahrer sind, und legt neben den verfolgten Fahrer
/// sein Ortsblatt.
/// </summary>
public partial class Spielkarte : UserControl
{
    /// <summary>Der geteilte Kartendienst.</summary>
    public static Kartendienst? Dienst { get; set; }

    /// <summary>Woher die Karte die zuletzt genutzten Orte holt.</summary>
    public static Func<Task<LetzterOrt[]>>? LetzteOrte { get; set; }

    /// <summary>Woher die Karte die Niederlassungen holt; die Karte macht daraus Häuser.</summary>
    public static Func<Task<Kartenniederlassung[]>>? Niederlassungen { get; set; }

    /// <summary>
    /// Sind die zuletzt genutzten Orte schon vorbelegt? Einmal je Anwendung — darum statisch.
    /// </summary>
    private static bool _vorbelegt;

    /// <summary>
    /// The service captured by StarteAsync. ZeichneAsync reads from this instance, so later changes
    /// to the static Dienst do not reach a map that is already started.
    /// </summary>
    private Kartendienst? _dienst;

    public Spielkarte()
    {
        InitializeComponent();
        // Each change of the tracked driver on Flaeche rebuilds the side sheet.
        Flaeche.VerfolgtGeaendert += ZeigeBlatt;
        // Each resize of Buehne lays the sheet out again from the new size.
        Buehne.SizeChanged += (_, e) => PasseBlattAn(e.NewSize);
        // Called here so the lock overlay already matches the initial Sperrtext, which is null and
        // therefore unlocked.
        PasseSperreAn();
    }

    public IEnumerable<FahrerStand>? Fahrer { get => GetValue(FahrerProperty); set => SetValue(FahrerProperty, value); }

    public IEnumerable<Kartenanhaenger>? Anhaenger { get => GetValue(AnhaengerProperty); set => SetValue(AnhaengerProperty, value); }

    public string? Sperrtext { get => GetValue(SperrtextProperty); set => SetValue(SperrtextProperty, value); }

    public System.Windows.Input.ICommand? ShopKommando
    {
        get => GetValue(ShopKommandoProperty);
        set => SetValue(ShopKommandoProperty, value);
    }

    /// <summary>
    /// The command runs with a null parameter, and only when CanExecute allows it.
    /// </summary>
    private void AufZumShop(object? sender, RoutedEventArgs e)
    {
        var kommando = ShopKommando;
        if (kommando is not null && kommando.CanExecute(null)) kommando.Execute(null);
    }

    /// <summary>Ist die Karte gesperrt? Das Blatt bleibt dann ganz <i>hinter</i> der Sperre.</summary>
    private bool Gesperrt => !string.IsNullOrEmpty(Sperrtext);

    public bool MerktLetzte { get => GetValue(MerktLetzteProperty); set => SetValue(MerktLetzteProperty, value); }

    public bool IstAktiv { get => GetValue(IstAktivProperty); set => SetValue(IstAktivProperty, value); }

    public SpielArt Spiel { get => GetValue(SpielProperty); set => SetValue(SpielProperty, value); }

    public string? VonStadt { get => GetValue(VonStadtProperty); set => SetValue(VonStadtProperty, value); }
    public string? NachStadt { get => GetValue(NachStadtProperty); set => SetValue(NachStadtProperty, value); }
    public string? VonFirma { get => GetValue(VonFirmaProperty); set => SetValue(VonFirmaProperty, value); }
    public string? NachFirma { get => GetValue(NachFirmaProperty); set => SetValue(NachFirmaProperty, value); }

    /// <summary>Die Fahrer, die gerade auf der Karte gezeigt werden.</summary>
    private List<FahrerStand> _gezeigt = new();

    /// <summary>Das Spiel, für das die Karte gerade geladen ist.</summary>
    private SpielArt? _geladenesSpiel;

    /// <summary>Welche Ansicht zu diesem Spiel geladen ist.</summary>
    private string? _geladeneAnsicht;

    /// <summary>Bereit — das Blatt, oder der Wink, dass es keines gibt.</summary>
    private bool _bereit;

    /// <summary>Geladen wird schon.</summary>
    private bool _startet;

    /// <summary>Mehrere Anstöße kurz nacheinander zeichnen die Fahrer nur einmal neu.</summary>
    private bool _fahrerGeplant;

    /// <summary>
    /// Routes each property change to its reaction. Sperrtext, ShopKommando, MerktLetzte and the
    /// two lists return early. IstAktiv starts or tears down the map, and the game and town
    /// properties redraw it only once the map is ready.
    /// </summary>
    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == SperrtextProperty)
        {
            // A lock change also redraws the drivers, because a locked map shows none.
            PasseSperreAn();
            PlaneFahrer();
            return;
        }

        // The shop command affects only the overlay, which shows its button when the command is
        // set.
        if (change.Property == ShopKommandoProperty)
        {
            PasseSperreAn();
            return;
        }

        if (change.Property == MerktLetzteProperty)
        {
            PlaneFahrer();
            return;
        }

        if (change.Property == FahrerProperty || change.Property == AnhaengerProperty)
        {
            // Moves the collection handler from the old list to the new one. The new list is
            // subscribed only when the control is loaded, because OnLoaded subscribes all current
            // lists itself.
            if (change.OldValue is INotifyCollectionChanged altListe)
            {
                altListe.CollectionChanged -= AufFahreraenderung;
            }

            if (change.NewValue is INotifyCollectionChanged liste && IsLoaded)
            {
                liste.CollectionChanged += AufFahreraenderung;
            }

            PlaneFahrer();
            return;
        }

        if (change.Property == IstAktivProperty)
        {
            if (change.NewValue is true)
            {
                // Starting needs the static Dienst. Without it, IstAktiv = true does nothing until
                // a later OnLoaded finds a service.
                if (Dienst is { } dienst)
                {
                    _ = StarteAsync(dienst);
                }
            }
            else
            {
                RaeumeAb();
            }
        }
        else if (change.Property == SpielProperty || change.Property == VonStadtProperty
              || change.Property == NachStadtProperty || change.Property == VonFirmaProperty
              || change.Property == NachFirmaProperty)
        {
            // Before the map is ready there is nothing to redraw, because StarteAsync reads the
            // current values when it draws.
            if (_bereit)
            {
                _ = ZeichneAsync();
            }
        }
    }

    /// <summary>
    /// Removing before adding keeps each handler subscribed exactly once, even when the control is
    /// loaded several times.
    /// </summary>
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        if (Dienst is { } nachgladen)
        {
            nachgladen.WahlGeaendert -= AufKartenwahl;
            nachgladen.WahlGeaendert += AufKartenwahl;
        }

        foreach (var liste in Listen())
        {
            liste.CollectionChanged -= AufFahreraenderung;
            liste.CollectionChanged += AufFahreraenderung;
        }

        // IstAktiv kann schon gesetzt sein, bevor die Karte geladen ist — dann startet sie hier.
        if (IstAktiv && Dienst is { } warDa)
        {
            _ = StarteAsync(warDa);
        }
    }

    /// <summary>
    /// Unloading clears the map and drops every subscription made in OnLoaded and
    /// OnPropertyChanged.
    /// </summary>
    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);

        RaeumeAb();
        if (Dienst is { } aufab)
        {
            aufab.WahlGeaendert -= AufKartenwahl;
        }

        foreach (var liste in Listen())
        {
            liste.CollectionChanged -= AufFahreraenderung;
        }
    }

    /// <summary>
    /// Yields only the bound lists that report changes. A plain array yields nothing and is read
    /// only when a redraw happens for another reason.
    /// </summary>
    private IEnumerable<INotifyCollectionChanged> Listen()
    {
        if (Fahrer is INotifyCollectionChanged fahrer)
        {
            yield return fahrer;
        }

        if (Anhaenger is INotifyCollectionChanged anhaenger)
        {
            yield return anhaenger;
        }
    }

    /// <summary>Kommt ein Fahrer dazu oder zieht wieder aus, gilt es für die Zeichnung.</summary>
    private void AufFahreraenderung(object? sender, NotifyCollectionChangedEventArgs e)
    {
        PlaneFahrer();
    }

    /// <summary>
    /// Die Kartenwahl schlägt auf die Karte durch: die Ansicht ändert sich dann ohne Spielwechsel.
    /// </summary>
    private void AufKartenwahl()
    {
        // Posts the redraw to the UI thread, so it runs there whatever thread raised
        // WahlGeaendert.
        Dispatcher.UIThread.Post(() =>
        {
            if (_bereit)
            {
                _ = ZeichneAsync();
            }
        });
    }

    /// <summary>
    /// Batches redraws: the flag stays set until the posted Background-priority callback runs. For
    /// example, three collection changes in one burst lead to a single ZeichneFahrer.
    /// </summary>
    private void PlaneFahrer()
    {
        if (_fahrerGeplant)
        {
            return;
        }

        _fahrerGeplant = true;
        Dispatcher.UIThread.Post(() =>
        {
            _fahrerGeplant = false;
            ZeichneFahrer();
        }, DispatcherPriority.Background);
    }

    private void ZeichneFahrer()
    {
        // Positions are dropped while the loaded map belongs to another game than Spiel, for
        // example while ZeichneAsync is still loading after a game change.
        if (!_bereit || _geladenesSpiel != Spiel)
        {
            return;
        }

        // When locked, trailers and drivers are emptied and tracking is ended, so nothing shows
        // through the blur.
        if (Gesperrt)
        {
            _gezeigt = new List<FahrerStand>();
            Flaeche.SetzeAnhaenger(Array.Empty<Kartenkasten>());
            Flaeche.SetzeFahrer(Array.Empty<Kartenfahrer>());
            if (Flaeche.Verfolgt != null)
            {
                Flaeche.Verfolge(null);
            }

            return;
        }

        // Trailers are drawn even when no driver list is bound.
        Flaeche.SetzeAnhaenger((Anhaenger ?? Array.Empty<Kartenanhaenger>())
            .Select(a => new Kartenkasten(a.Schild, a.Ort, a.X, a.Z)));

        if (Fahrer == null)
        {
            return;
        }

        var spiel = Spiel;
        // With MerktLetzte, Gedaechtnis decides which drivers to show. Otherwise only drivers
        // whose Zeigbar accepts the game are shown. The list is copied so that ZeigeBlatt can look
        // drivers up later.
        _gezeigt = (MerktLetzte
            ? Gedaechtnis.Zeige(Fahrer, spiel)
            : Fahrer.Where(f => f.Zeigbar(spiel))).ToList();
        // A missing world position is drawn at 0,0, and a driver counts as moving only when Tempo
        // > 0.
        Flaeche.SetzeFahrer(_gezeigt
            .Select(f => new Kartenfahrer(f.UserId, f.Namenszeile, f.WeltX ?? 0f, f.WeltZ ?? 0f, f.Richtung,
                Stadtanzeige.Name(f.NachStadt), f.Tempo > 0, f.Zuletzt, f.Schmuck, f.Busfahrzeug)));

        // The tracked driver's record may have changed or disappeared, so the sheet is refreshed.
        ZeigeBlatt();
    }

    /// <summary>Die Breite, unter der das Ortsblatt unten über die ganze Breite der Karte liegt.</summary>
    private const double Schmalgrenze = 520;
    /// <summary>
    /// Margin around the sheet in the wide layout; Blattraeume is the margin in the narrow layout.
    /// </summary>
    private const double Raender = 12;
    private const double Blattraeume = 8;

    /// <summary>
    /// Das Blatt richtet sich nach der <b>nutzbaren Breite</b> der Karte: schmal liegt es unten
    /// über die ganze Breite, breit steht es rechts oben.
    /// </summary>
    private void PasseBlattAn(Size groesse)
    {
        // Example: a width of 500 is below 520, so the layout is narrow. A height of 600 then caps
        // the sheet at max(160, 270) = 270, and a height of 300 caps it at 160.
        _schmal = groesse.Width < Schmalgrenze;

        if (_schmal)
        {
            // A NaN width clears any fixed width, so Stretch can fill the whole row.
            Blatt.Width = double.NaN;
            Blatt.Margin = new Thickness(Blattraeume);
            Blatt.HorizontalAlignment = HorizontalAlignment.Stretch;
            Blatt.VerticalAlignment = VerticalAlignment.Bottom;
            // Auf einem schmalen Schirm nimmt das Blatt höchstens knapp die halbe Höhe
            Blatt.MaxHeight = Math.Max(160, groesse.Height * 0.45);
        }
        else
        {
            // In the wide layout the sheet has a fixed width of 280, sits top right and has no
            // height cap.
            Blatt.Width = 280;
            Blatt.Margin = new Thickness(Raender);
            Blatt.HorizontalAlignment = HorizontalAlignment.Right;
            Blatt.VerticalAlignment = VerticalAlignment.Top;
            Blatt.MaxHeight = double.PositiveInfinity;
        }

        ZeigeBlatt();
    }

    /// <summary>Auf schmalem Schirm klappt das Blatt seine Daten auf und zu.</summary>
    private bool _schmal;
    /// <summary>
    /// Whether the narrow sheet shows its data. It is reset whenever another driver is tracked, and
    /// it has no effect in the wide layout.
    /// </summary>
    private bool _aufgeklappt;

    private void AufKlappen(object? sender, RoutedEventArgs e)
    {
        _aufgeklappt = !_aufgeklappt;
        ZeigeBlatt();
    }

    /// <summary>Das Blatt merkt sich, an welchem Fahrer es offen steht.</summary>
    private int? _zuletztVerfolgt;

    /// <summary>
    /// Builds the sheet from the tracked id. The DataContext is replaced only when the driver is
    /// among the shown drivers. Otherwise the last record stays and Nichtda shows instead of the
    /// status and data.
    /// </summary>
    private void ZeigeBlatt()
    {
        if (Flaeche.Verfolgt is not int id)
        {
            Blatt.IsVisible = false;
            _zuletztVerfolgt = null;
            return;
        }

        // Ein anderer Fahrer klappt das Blatt wieder ein.
        if (_zuletztVerfolgt != id)
        {
            _zuletztVerfolgt = id;
            _aufgeklappt = false;
        }

        // Looks the driver up in _gezeigt, so a driver filtered out by Zeigbar or Gedaechtnis
        // counts as not there.
        var f = _gezeigt.FirstOrDefault(f => f.UserId == id);
        if (f != null)
        {
            Blatt.DataContext = f;
        }

        Nichtda.IsVisible = f == null;
        Zustandszeile.IsVisible = f != null;
        // The data always shows in the wide layout. In the narrow layout it shows only after
        // AufKlappen has opened it.
        Daten.IsVisible = f != null && (!_schmal || _aufgeklappt);
        Trenner.IsVisible = Daten.IsVisible;
        Klapper.IsVisible = _schmal && f != null;
        // The button label is passed through Uebersetzung.Text, and its arrow shows whether
        // pressing it opens or closes the data.
        Klapper.Content = Uebersetzung.Text(_aufgeklappt ? "Weniger ▴" : "Details ▾");

        // Ist der Fahrer nicht mehr da, bleibt das Blatt mit seinem letzten Stand stehen.
        Blatt.IsVisible = Blatt.DataContext is FahrerStand;
    }

    /// <summary>
    /// Ends tracking on Flaeche.
    /// </summary>
    private void AufNichtMehrFolgen(object? sender, RoutedEventArgs e)
    {
        Flaeche.Verfolge(null);
    }

    // ----------------------------------------------------------------
    // Sperre
    // ----------------------------------------------------------------

    /// <summary>Die Karte läuft weiter darunter, unscharf und stumm.</summary>
    private void PasseSperreAn()
    {
        // Blur radius 12; hit testing and zoom are switched off, so the map under the lock cannot
        // be moved.
        Flaeche.Effect = Gesperrt ? new BlurEffect { Radius = 12 } : null;
        Flaeche.IsHitTestVisible = !Gesperrt;
        Zoom.IsEnabled = !Gesperrt;
        Sperrhinweis.Text = Sperrtext ?? "";
        // The shop button is visible whenever a command is bound.
        ZumShop.IsVisible = ShopKommando != null;
        Sperre.IsVisible = Gesperrt;
    }

    // ----------------------------------------------------------------
    // Laden
    // ----------------------------------------------------------------

    /// <summary>Legt die zuletzt genutzten Orte einmal ins Gedächtnis; scheitert es, gilt es als nicht versucht.</summary>
    private async Task BelegeVorAsync()
    {
        // The static flag is set before the first await, so a second call during loading returns
        // at once. Only the three listed failure types reset it, so a later start tries again.
        // Other exceptions are not caught here.
        var letzte = LetzteOrte;
        if (_vorbelegt || letzte == null)
        {
            return;
        }

        _vorbelegt = true;
        try
        {
            var orte = await letzte();
            Gedaechtnis.Vorbelege(orte);
            // Redraws so that drivers known from the prefilled places can appear.
            PlaneFahrer();
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
        {
            _vorbelegt = false;
        }
    }

    /// <summary>
    /// Clearing _geladenesSpiel and _geladeneAnsicht forces the next ZeichneAsync to rebuild every
    /// layer. Clearing _bereit makes any pending ZeichneAsync or ZeichneFahrer stop early.
    /// </summary>
    private void RaeumeAb()
    {
        _bereit = false;
        _geladenesSpiel = null;
        _geladeneAnsicht = null;
        Flaeche.Verfolge(null);
        Flaeche.Leere();
        Flaeche.IsVisible = false;
        Zoom.IsVisible = false;
        Meldung.Text = Uebersetzung.Text("Karte wird geladen");
        Meldung.IsVisible = true;
    }

    private void AufNaeher(object? sender, RoutedEventArgs e)
    {
        // Zooms one step around the centre of Flaeche; AufWeiter does the same with -1.
        Flaeche.ZoomeUm(1, new Point(Flaeche.Bounds.Width / 2, Flaeche.Bounds.Height / 2));
    }

    private void AufWeiter(object? sender, RoutedEventArgs e)
    {
        Flaeche.ZoomeUm(-1, new Point(Flaeche.Bounds.Width / 2, Flaeche.Bounds.Height / 2));
    }

    /// <summary>
    /// _startet blocks a second start while the first is still awaiting. _bereit must be set before
    /// ZeichneAsync, because ZeichneAsync returns at once without it. The finally block clears
    /// _startet even when drawing throws.
    /// </summary>
    public async Task StarteAsync(Kartendienst dienst)
    {
        if (_bereit || _startet)
        {
            return;
        }

        _startet = true;
        _dienst = dienst;
        try
        {
            Meldung.Text = Uebersetzung.Text("Karte wird geladen");
            Meldung.IsVisible = true;
            Flaeche.IsVisible = true;
            Zoom.IsVisible = true;
            _bereit = true;
            await ZeichneAsync();
            if (MerktLetzte)
            {
                _ = BelegeVorAsync();
            }
        }
        finally
        {
            _startet = false;
        }
    }

    /// <summary>
    /// Fetches the branches and turns them into houses. A fetch failure of the three listed types
    /// returns early and leaves the houses unchanged.
    /// </summary>
    private async Task SetzeHaeuserAsync(Kartenblatt blatt, SpielArt spiel)
    {
        var holen = Niederlassungen;
        if (holen is null)
        {
            return;
        }

        Kartenniederlassung[] stand;
        try
        {
            stand = await holen();
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
        {
            return;
        }

        // Branches are filtered by a game number: 1 for SpielArt.American, 0 for every other game.
        var nummer = spiel == SpielArt.American ? 1 : 0;
        Flaeche.SetzeHaeuser(blatt.Niederlassungsorte(stand.Where(n => n.Spiel == nummer))
            .Select(ort => new Kartenhaus(ort.X, ort.Z,
            [
                .. ort.Eintraege.Select(e =>
                {
                    // The short label is Kuerzel when it is non-empty, otherwise Spedition.
                    string kuerzel = (e.Kuerzel != null && e.Kuerzel.Length > 0) ? e.Kuerzel : e.Spedition;
                    string firma = ort.Firma;
                    // The second line is "Firma, Stadt" when the place has a non-empty firm,
                    // otherwise just the town.
                    return new Hauseintrag(kuerzel,
                        (firma != null && firma.Length > 0) ? firma + ", " + ort.Stadt : ort.Stadt,
                        e.Besitzertext, e.Eigene);
                })
            ])));
    }

    /// <summary>
    /// Loads the sheet for the current game and view, rebuilds the layers when needed, then sets
    /// the route and drivers. Several awaits come first, so the ready state is checked again after
    /// them.
    /// </summary>
    private async Task ZeichneAsync()
    {
        if (!_bereit || _dienst is null)
        {
            return;
        }

        var spiel = Spiel;
        var wahl = _dienst.Wahl;
        var ordner = wahl.Ordner(spiel);
        // aus is the set of names excluded by the current choice. It feeds both the view key and
        // the layers.
        var aus = wahl.AusIn(ordner);

        var ansichtsblatt = await _dienst.HoleAnsichtAsync(ordner);
        // A sheet specific to the view wins; without one, the plain game sheet is used.
        var blatt = ansichtsblatt ?? await _dienst.HoleAsync(spiel);

        var wurzel = ansichtsblatt is null ? Kartendienst.Wurzel(spiel) : Kartendienst.Wurzel(ordner);
        // A key that does not depend on set order: root "r" with aus {"b","a"} gives "r|a,b",
        // thanks to the ordinal sort.
        var ansicht = wurzel + "|" + string.Join(",", aus.Order(StringComparer.Ordinal));

        // RaeumeAb may have run during the awaits above.
        if (!_bereit)
        {
            return; // verlassen, während das Blatt gelesen wurde
        }

        // With no sheet on the server, the map is hidden and only the message shows.
        if (blatt is null)
        {
            Flaeche.IsVisible = false;
            Zoom.IsVisible = false;
            Meldung.IsVisible = true;
            Meldung.Text = Uebersetzung.Text("Für dieses Spiel liegt noch keine Karte auf dem Server.");
            return;
        }

        Flaeche.IsVisible = true;
        Zoom.IsVisible = true;
        Meldung.IsVisible = false;
        Meldung.Text = "";

        // Layers, towns, symbols and houses are rebuilt only when the game or view key changed.
        // The route and drivers below update on every call.
        if (_geladenesSpiel != spiel || _geladeneAnsicht != ansicht)
        {
            Flaeche.Starte(wurzel, blatt.Grenzen.MaxZoom, blatt.Grenzen, Schichten(blatt.Aufbau, aus));
            Flaeche.SetzeStaedte(blatt.Orte.Where(HatNamen).Select(o => new Kartenort(o.Name, o.X, o.Z)));
            Flaeche.SetzeSymbole(wurzel,
                blatt.Firmen.Where(Firmenort.HatBild).Select(f => new Kartensymbol("Company", f.Bild, f.X, f.Z))
                .Concat(blatt.Punkte.Where(Kartenpunkt.HatBild).Select(p => new Kartensymbol(p.Typ, p.Bild, p.X, p.Z))));

            await SetzeHaeuserAsync(blatt, spiel);

            // Recorded only after the layers are built. ZeichneFahrer draws drivers only once
            // _geladenesSpiel matches Spiel.
            _geladenesSpiel = spiel;
            _geladeneAnsicht = ansicht;
        }

        // A null town is searched as an empty string.
        var von = blatt.Finde(VonStadt ?? "");
        var nach = blatt.Finde(NachStadt ?? "");
        // When either town is not found, the route is cleared. The whole map is shown only when no
        // driver list is bound.
        if (von is null || nach is null)
        {
            Flaeche.LeereStrecke();
            if (Fahrer is null)
            {
                Flaeche.ZeigeGanzeKarte();
            }

            ZeichneFahrer();
            return;
        }

        // A firm found in the town supplies the stop position and image. Otherwise the town's
        // position is used, with empty strings for the missing firm name and image.
        var vonFirma = blatt.FindeFirma(VonFirma, von);
        var nachFirma = blatt.FindeFirma(NachFirma, nach);

        Flaeche.ZeigeStrecke(
            new Kartenhalt(vonFirma?.X ?? von.X, vonFirma?.Z ?? von.Z, von.Name, VonFirma ?? "", vonFirma?.Bild ?? ""),
            new Kartenhalt(nachFirma?.X ?? nach.X, nachFirma?.Z ?? nach.Z, nach.Name, NachFirma ?? "", nachFirma?.Bild ?? ""));

        ZeichneFahrer();
    }
}
