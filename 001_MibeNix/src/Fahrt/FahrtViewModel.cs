/*
 * Drives a telemetry-based driving screen for a truck or bus game. Telemetry, driver-list,
 * navigation, dispatch-plan, bus-tour and anti-AFK events are posted onto the captured UI context,
 * then folded into state. Telemetry goes through Uebernimm(TelemetrieStand), which updates
 * distance trackers, Stand, wear rows, consumption, the recording warning, arrival time and the
 * vehicle-intake check, then forwards the state to each driver source. Setting Stand raises a
 * single notification that OnPropertyChanged fans out to the Standwerte table, announcing only
 * values that changed and staying silent while every registered view is hidden. Commands write
 * jobs or tours into the game, start games and control the running job.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Jobs;
using MibeNix.Niederlassungen;
using MibeNix.Services;

using MibeNix.Dispo;

namespace MibeNix.Fahrt;

public sealed partial class FahrtViewModel : ObservableObject
{
    /// <summary>
    /// Captured once when the object is built. It is null if construction happens on a thread
    /// without a synchronization context, and then every posted step runs inline on the calling
    /// thread.
    /// </summary>
    private readonly SynchronizationContext? _oberflaeche
        = SynchronizationContext.Current;

    /// <summary>
    /// Optional one-shot timer. When it is null, ZeigeUhr is false and StelleUhr does nothing, so
    /// Uhrzeit keeps the value it got at construction.
    /// </summary>
    private readonly ITakt? _uhrtakt;

    [ObservableProperty]
    private string _uhrzeit = Fahrtuhr.Text( DateTime.Now );

    public bool ZeigeUhr => _uhrtakt is not null;

    /// <summary>
    /// Schedules a single tick for the next minute boundary instead of a fixed period. Each tick is
    /// re-aligned to the real clock, so drift does not build up.
    /// </summary>
    private void StelleUhr()
    {
        _uhrtakt?.Starte( Fahrtuhr.BisNaechsteMinute( DateTime.Now ), AufMinute );
    }
    /// <summary>
    /// Stops the finished timer, writes the new minute text, then arms the next one-shot tick.
    /// Without StelleUhr here the clock would stop after its first update.
    /// </summary>
    private void AufMinute()
    {
        _uhrtakt?.Stoppe();
        Uhrzeit = Fahrtuhr.Text( DateTime.Now );
        StelleUhr();
    }

    /// <summary>
    ///     Legt einen Schritt auf den Oberflächenstrang. Gibt es keinen,
    ///     wird er gleich ausgeführt.
    /// </summary>
    private void AufOberflaeche( Action schritt )
    {
        // Without a UI context, for example when built outside a UI thread, there is nothing to
        // post to, so the step runs synchronously.
        if( _oberflaeche is null )
        {
            schritt();
            return;
        }

        // Post queues the step and returns at once. The caller does not wait, and the step runs
        // later in the order the context dispatches it.
        _oberflaeche.Post( _ => schritt(), null );
    }

    [ObservableProperty]
    private bool _abgetrennt;

    /// <summary>
    ///     Ob sich schon eine Ansicht gemeldet hat – bis dahin gilt die
    ///     Anzeige nicht als verdeckt.
    /// </summary>
    private bool _kenntAnsichten;

    /// <summary>Ob keine Ansicht mehr sichtbar ist.</summary>
    private bool Verdeckt => _kenntAnsichten && _betrachter.Count == 0;

    /// <summary>
    ///     Eine Ansicht meldet, ob sie sichtbar ist.
    /// </summary>
    public void Betrachte( object ansicht, bool sichtbar )
    {
        // Taken before the set changes, so a switch from hidden to visible can be told apart.
        // Example: the only view reports false, the set empties and Verdeckt becomes true; when it
        // later reports true, wasVerdeckt is true and Verdeckt is false, so Stand is re-raised.
        bool wasVerdeckt = Verdeckt;
        // Once any view has reported, an empty set counts as hidden. Before that, Verdeckt stays
        // false and notifications always go out.
        _kenntAnsichten = true;

        // The set ignores a duplicate Add of the same view, and Remove of an unregistered view is
        // a no-op, so repeated reports are harmless.
        if( sichtbar )
            _betrachter.Add( ansicht );
        else
            _betrachter.Remove( ansicht );

        // Beim Wiederauftauchen den Stand neu melden – sonst zeigte die
        // Anzeige den Stand, mit dem sie verdeckt wurde, statt den von jetzt.
        if( wasVerdeckt && !Verdeckt )
            OnPropertyChanged( nameof( Stand ) );
    }

    /// <summary>
    /// Every property notification of the class passes through here, including those raised by the
    /// generated [ObservableProperty] setters. A Stand change fans out to all derived display
    /// values, and any other name clears that name's cache entry.
    /// </summary>
    protected override void OnPropertyChanged( System.ComponentModel.PropertyChangedEventArgs e )
    {
        // Wird eine Stelle einzeln gemeldet, gilt ihr gespiegelter Wert nicht mehr.
        if( e.PropertyName != nameof( Stand ) )
        {
            // Dropping the cached value makes the next Stand fan-out re-announce this name even if
            // its value is unchanged. MeldeSteuerung depends on this: it raises Frachtname on its
            // own, and the following Stand update sends Frachtname again.
            if( e.PropertyName is { } name )
                _gemeldeteWerte.Remove( name );

            // Names other than Stand are always forwarded, even while all views are hidden.
            base.OnPropertyChanged( e );
            return;
        }

        // Ist keine Ansicht sichtbar, wird der Stand nicht gemeldet.
        if( Verdeckt )
            return;

        // Stand itself is raised first, then each derived value whose result changed since it was
        // last announced.
        base.OnPropertyChanged( e );
        MeldeStandwerte();
    }

    /// <summary>
    /// Evaluates every getter in Standwerte against the current state and raises only those whose
    /// value differs from the cached one. A telemetry tick therefore does not redraw fields that
    /// stayed the same.
    /// </summary>
    private void MeldeStandwerte()
    {
        foreach( (string stelle, Func<FahrtViewModel, object?> zu) in Standwerte )
        {
            object? wert = zu( this );

            // An entry is announced when it was never announced or when object.Equals says it
            // differs. Boxed numbers and strings compare by value, so a float that stays at 12.5
            // is not re-raised.
            if( !_gemeldeteWerte.TryGetValue( stelle, out object? alt ) || !object.Equals( alt, wert ) )
            {
                // Calls the base directly, so this announcement does not pass through the override
                // and clear the cache entry that the next line writes.
                base.OnPropertyChanged( new System.ComponentModel.PropertyChangedEventArgs( stelle ) );
                _gemeldeteWerte[ stelle ] = wert;
            }
        }
    }

    /// <summary>
    ///     Die Anzeigestellen, deren Wert vom Stand kommt.
    /// </summary>
    private static readonly (string Stelle, Func<FahrtViewModel, object?> Zu)[] Standwerte =
    {
        (nameof( Zustand ), f => f.Zustand),
        (nameof( Zustandsname ), f => f.Zustandsname),
        (nameof( ZustandText ), f => f.ZustandText),
        (nameof( ZusatzText ), f => f.ZusatzText),
        (nameof( Hindernis ), f => f.Hindernis),
        (nameof( ZeigeHindernis ), f => f.ZeigeHindernis),
        (nameof( ZeigeSpiel ), f => f.ZeigeSpiel),
        (nameof( ZeigeSpielStart ), f => f.ZeigeSpielStart),
        (nameof( ZeigeMesswerte ), f => f.ZeigeMesswerte),
        (nameof( ZeigeAuftrag ), f => f.ZeigeAuftrag),
        (nameof( ZeigeKeinAuftrag ), f => f.ZeigeKeinAuftrag),
        (nameof( Frachtname ), f => f.Frachtname),
        (nameof( Vonstadt ), f => f.Vonstadt),
        (nameof( Nachstadt ), f => f.Nachstadt),
        (nameof( Frachtgewicht ), f => f.Frachtgewicht),
        (nameof( Frachttonnen ), f => f.Frachttonnen),
        (nameof( Gesamtstrecke ), f => f.Gesamtstrecke),
        (nameof( WartetAufsSpiel ), f => f.WartetAufsSpiel),
        (nameof( Steuerungstext ), f => f.Steuerungstext),
        (nameof( LkwZeile ), f => f.LkwZeile),
        (nameof( GangText ), f => f.GangText),
        (nameof( VerschleissName ), f => f.VerschleissName),
        (nameof( VerschleissStufe ), f => f.VerschleissStufe),
        (nameof( TankKnapp ), f => f.TankKnapp),
        (nameof( TankSchritt ), f => f.TankSchritt),
        (nameof( ZeigeTempolimit ), f => f.ZeigeTempolimit),
        (nameof( Spielart ), f => f.Spielart),
        (nameof( Streckentext ), f => f.Streckentext),
        (nameof( Anhaengerschaden ), f => f.Anhaengerschaden),
        (nameof( Tempowarnung ), f => f.Tempowarnung),
        (nameof( ZeigeTempowarnung ), f => f.ZeigeTempowarnung),
        (nameof( Tempomattext ), f => f.Tempomattext),
        (nameof( Limittext ), f => f.Limittext),
        (nameof( Faehretext ), f => f.Faehretext),
        (nameof( Tachostandtext ), f => f.Tachostandtext),
        (nameof( HatKilometerstand ), f => f.HatKilometerstand),
        (nameof( Reichweitetext ), f => f.Reichweitetext),
        (nameof( Reservetext ), f => f.Reservetext),
        (nameof( Verbrauchtext ), f => f.Verbrauchtext),
        (nameof( Verbrauchanteil ), f => f.Verbrauchanteil),
        (nameof( Geladentext ), f => f.Geladentext),
        (nameof( Erloestext ), f => f.Erloestext),
        (nameof( Kennzeichen ), f => f.Kennzeichen),
        (nameof( ZeigeKennzeichen ), f => f.ZeigeKennzeichen),
        (nameof( Kennzeichenland ), f => f.Kennzeichenland),
        (nameof( Lkwbild ), f => f.Lkwbild),
        (nameof( Vonzeile ), f => f.Vonzeile),
        (nameof( Nachzeile ), f => f.Nachzeile),
        (nameof( Gefahrentext ), f => f.Gefahrentext),
        (nameof( Restzeile ), f => f.Restzeile),
        (nameof( Fortschritt ), f => f.Fortschritt),
        (nameof( ZeigeTempomat ), f => f.ZeigeTempomat),
        (nameof( Ladungszusatz ), f => f.Ladungszusatz),
        (nameof( Geladenname ), f => f.Geladenname),
        (nameof( Anhaengername ), f => f.Anhaengername),
        (nameof( Navitafel ), f => f.Navitafel),
        (nameof( ZeigeNavi ), f => f.ZeigeNavi),
        (nameof( KannNaviZeigen ), f => f.KannNaviZeigen),
    };

    /// <summary>
    /// Starts as Verbindungsfrei with no game and zero values, so the start buttons show before any
    /// telemetry arrives.
    /// </summary>
    [ObservableProperty]
    private TelemetrieStand _stand = new( TelemetrieZustand.Verbindungsfrei, null, 0 );

    /// <summary>
    ///     Der zuletzt gemeldete Wert je Stelle.
    /// </summary>
    private readonly Dictionary<string, object?> _gemeldeteWerte = new();

    /// <summary>Die Ansichten, die gerade sichtbar sind.</summary>
    private readonly HashSet<object> _betrachter = new();

    /// <summary>
    /// Receives VerbrauchProKm times 100 on each tick with a vehicle and is reset without one.
    /// Verbrauchtext and Verbrauchanteil read its smoothed Wert.
    /// </summary>
    private readonly Verbrauchsglaettung _verbrauch = new();

    /// <summary>
    /// The order is fixed: AktualisiereZustand writes by index, with 0 for the engine, 1 for the
    /// chassis, 2 for the tyres and 3 for the trailer.
    /// </summary>
    public ObservableCollection<Verschleisszeile> Verschleiss { get; } = new()
    {
        new( Uebersetzung.Vormerken( "Motor" ) ),
        new( Uebersetzung.Vormerken( "Fahrgestell" ) ),
        new( Uebersetzung.Vormerken( "Reifen" ) ),
        new( Uebersetzung.Vormerken( "Anhänger" ) ),
    };

    /// <summary>
    /// Holds other drivers only. Fuege filters out the session's own user id, while Kartenfahrer
    /// keeps it.
    /// </summary>
    public ObservableCollection<FahrerStand> Fahrer { get; } = new();

    /// <summary>
    ///     Alle Fahrer für die Karte, auch der eigene.
    /// </summary>
    public ObservableCollection<FahrerStand> Kartenfahrer { get; } = new();

    /// <summary>
    ///     Die Kaufliste der Niederlassung.
    /// </summary>
    private Kauffahrzeug[] _alleLkw = Array.Empty<Kauffahrzeug>();

    /// <summary>
    ///     Der zuletzt gesehene Lkw, für den die Kaufliste abgeglichen wurde.
    /// </summary>
    private string _zuletztGesehenAufnahme = "";

    /// <summary>
    /// The game id for which _alleLkw was last loaded successfully. While it is null or differs
    /// from the current Spielart, ZeigeAufnahme is false and AktualisiereAufnahmekatalogAsync
    /// reloads.
    /// </summary>
    private int? _katalogSpiel;

    /// <summary>
    /// True while an intake request is running. It makes KannAufnehmen false so the command cannot
    /// be started twice.
    /// </summary>
    private bool _aufnahmeLaedt;

    public TelemetrieZustand Zustand => Stand.Zustand;

    public string Zustandsname => Stand.Zustand.ToString();

    public bool ZeigeSpielStart => Zustand == TelemetrieZustand.Verbindungsfrei;

    public bool ZeigeMesswerte => Stand.HatFahrzeug;

    /// <summary>
    /// The job panel shows when either the game reports a job or the app is guiding one that the
    /// game has not picked up yet.
    /// </summary>
    public bool ZeigeAuftrag => Stand.AuftragLaeuft || Gefuehrt is not null;

    public bool ZeigeKeinAuftrag => !ZeigeAuftrag;

    private LaufenderAuftrag? Gefuehrt => _steuerung.Gefuehrt;

    /// <summary>
    /// Prefers the game's text when it is non-empty, then the app's value, then "". Example:
    /// Stand.Fracht "" with Gefuehrt.Fracht "Holz" gives "Holz".
    /// </summary>
    private static string Ersatz( string ausDemSpiel, string? ausDerApp )
        => ausDemSpiel.Length > 0 ? ausDemSpiel : ausDerApp ?? "";

    public string Frachtname => Ersatz( Stand.Fracht, Gefuehrt?.Fracht );

    public string Vonstadt => Stadtanzeige.Name( Ersatz( Stand.VonStadt, Gefuehrt?.VonStadt ) );

    public string Nachstadt => Stadtanzeige.Name( Ersatz( Stand.NachStadt, Gefuehrt?.NachStadt ) );

    /// <summary>
    /// The game's cargo weight is trusted only above 50 kg. Below that the guided job's weight is
    /// used, or 0. Example: a game value of 20 kg with a guided 18000 kg gives 18000, which is 18 t
    /// in Frachttonnen.
    /// </summary>
    public float Frachtgewicht => Stand.FrachtKg > 50f ? Stand.FrachtKg : Gefuehrt?.FrachtKg ?? 0f;

    public float Frachttonnen => Frachtgewicht / 1000f;

    /// <summary>
    /// Priority is the app's planned km if positive, then the game's planned km if positive, then
    /// the total remembered by _strecke.
    /// </summary>
    public float Gesamtstrecke
        => Gefuehrt?.GeplantKm is float geplant && geplant > 0f
            ? geplant
            : Stand.GeplantKm > 0f
                ? Stand.GeplantKm
                : _strecke.Gesamt;

    /// <summary>
    /// The app has a guided job but the game does not report one running yet.
    /// </summary>
    public bool WartetAufsSpiel => Gefuehrt is not null && !Stand.AuftragLaeuft;

    /// <summary>
    /// 0.6 and above reads Schlecht, 0.25 up to below 0.6 reads Mittel, and lower reads Gut. For
    /// example, 0.3 gives Mittel.
    /// </summary>
    public string VerschleissStufe => Stand.VerschleissAerger switch
    {
        >= 0.6f => "Schlecht",
        >= 0.25f => "Mittel",
        _ => "Gut",
    };

    /// <summary>
    /// Requires a known tank size, so a zero size never flags a low tank. Below 15% counts as low,
    /// for example 0.1 of 400 l.
    /// </summary>
    public bool TankKnapp => Stand.TankGroesse > 0f && Stand.TankAnteil < 0.15f;

    /// <summary>
    /// The same 12.5% factor Reservetext applies to the tank size.
    /// </summary>
    public double TankReserveanteil => 0.125;

    /// <summary>
    /// A game name containing "American" selects American. A null or other name gives the enum's
    /// default value.
    /// </summary>
    public SpielArt Spielart
        => Stand.Spiel is { } spiel && spiel.Contains( "American" ) ? SpielArt.American : default;

    /// <summary>
    /// While waiting for the game only the planned total is known. Otherwise the remaining km is
    /// shown against Routenstrecke.
    /// </summary>
    public string Streckentext => WartetAufsSpiel
        ? Streckenanzeige.Geplant( Gesamtstrecke )
        : Streckenanzeige.Text( Stand.RestKm, Routenstrecke );

    /// <summary>
    /// When the driven distance is known, the route length is driven plus remaining, with a
    /// negative remaining clamped to 0. Example: 120 driven and 380 remaining give 500.
    /// </summary>
    private float Routenstrecke => _fahrstrecke.Bekannt
        ? _fahrstrecke.Gefahren + Math.Max( 0f, Stand.RestKm )
        : Gesamtstrecke;

    /// <summary>
    /// With the numbers above, 120 / 500 gives 0.24, clamped to the range 0 to 1. Without a driven
    /// distance, or with a zero route, the game's own progress value is used.
    /// </summary>
    public float Fortschritt => _fahrstrecke.Bekannt && Routenstrecke > 0f
        ? Math.Clamp( _fahrstrecke.Gefahren / Routenstrecke, 0f, 1f )
        : Stand.Fortschritt;

    public string Anhaengerschaden
    {
        get
        {
            // On a bus line this field shows the next stop instead of trailer damage, or "-" when
            // none is reported.
            if( Busfahrt )
                return Stand.NaechsterHalt.Length > 0 ? Stand.NaechsterHalt : "-";

            // The value is shown as a whole percentage only when a trailer is attached and its
            // wear is known. Otherwise a dash is shown.
            return Stand.AnhaengerDran && Stand.AnhaengerVerschleissBekannt
                ? Stand.VerschleissAnhaenger.ToString( "P0" )
                : "–";
        }
    }

    public bool ZeigeTempolimit => Stand.TempoLimit > 0;

    public bool ZeigeTempomat => Stand.Tempomat > 0;

    /// <summary>
    /// Example: 92 km/h in an 80 zone gives the text for 12 km/h too fast. A limit of 0 means no
    /// limit, so no warning is shown.
    /// </summary>
    public string Tempowarnung => Stand.TempoLimit > 0 && Stand.Tempo > Stand.TempoLimit
        ? Uebersetzung.Text( "{0} km/h zu schnell", Stand.Tempo - Stand.TempoLimit )
        : "";

    public bool ZeigeTempowarnung => Tempowarnung.Length > 0;

    public string Tempomattext => ZeigeTempomat ? Stand.Tempomat.ToString() : Uebersetzung.Text( "aus" );

    public string Limittext => ZeigeTempolimit ? Stand.TempoLimit.ToString() : Uebersetzung.Text( "kein" );

    /// <summary>
    /// Ferry takes precedence over train when both are reported.
    /// </summary>
    public string Faehretext => Stand.Faehre
        ? Uebersetzung.Text( "ja" )
        : Stand.Zug
            ? Uebersetzung.Text( "Zug" )
            : Uebersetzung.Text( "nein" );

    /// <summary>
    /// A reading of 0 or less counts as no odometer, so the text is empty and HatKilometerstand is
    /// false.
    /// </summary>
    public string Tachostandtext => Stand.TachoKm > 0f
        ? Uebersetzung.Text( "{0:N0} km", Stand.TachoKm )
        : "";

    public bool HatKilometerstand => Stand.TachoKm > 0f;

    public string Reichweitetext => Uebersetzung.Text( "{0:N0} km", Stand.ReichweiteKm );

    /// <summary>
    /// Reserve is 12.5% of the tank size. Example: 800 l gives 100 l.
    /// </summary>
    public string Reservetext => Uebersetzung.Text( "{0:N0} l", Stand.TankGroesse * 0.125 );

    public string Verbrauchtext => _verbrauch.Wert.ToString( "N1" );

    /// <summary>
    /// 60 fills the bar. Example: a smoothed value of 30 gives 0.5, and anything above 60 clamps to
    /// 1.
    /// </summary>
    public double Verbrauchanteil => Math.Clamp( (double)(_verbrauch.Wert / 60f), 0d, 1d );

    /// <summary>
    /// For bus lines the loaded field counts passengers. Otherwise it shows the cargo in tonnes
    /// with one decimal.
    /// </summary>
    public string Geladentext => Busfahrt
        ? Stand.FahrgaesteAnBord.ToString()
        : Uebersetzung.Text( "{0:N1} t", Frachttonnen );

    public bool Busfahrt => Stand.Buslinie;

    public string Ladungszusatz
    {
        get
        {
            if( !Busfahrt )
                return Uebersetzung.Text( "{0:N1} t", Frachttonnen );

            // Exactly one passenger uses the singular text. Every other count, including 0, uses
            // the plural form.
            return Stand.FahrgaesteAnBord == 1
                ? Uebersetzung.Text( "1 Fahrgast an Bord" )
                : Uebersetzung.Text( "{0} Fahrgäste an Bord", Stand.FahrgaesteAnBord );
        }
    }

    public string Geladenname => Busfahrt ? Uebersetzung.Text( "Fahrgäste" ) : Uebersetzung.Text( "Geladen" );

    public string Anhaengername => Busfahrt ? Uebersetzung.Text( "Nächster Halt" ) : Uebersetzung.Text( "Anhänger" );

    /// <summary>
    /// Uses a dollar sign for the American game and a euro sign otherwise.
    /// </summary>
    public string Erloestext => $"{Stand.Erloes:N0} {(Spielart == SpielArt.American ? "$" : "€")}";

    /// <summary>
    /// The company plate from Pannenhilfe takes precedence over the game's plate when it is
    /// non-empty.
    /// </summary>
    private string Firmenschild => Pannenhilfe?.Firmenkennzeichen ?? "";

    private string Firmenland => Pannenhilfe?.Firmenkennzeichenland ?? "";

    public string Kennzeichen => Firmenschild.Length > 0 ? Firmenschild : Stand.Kennzeichen;

    public bool ZeigeKennzeichen => Kennzeichen.Length > 0;

    /// <summary>
    /// The company country is used only when both the company plate and its country are non-empty.
    /// Otherwise the game's country goes to Laenderkennung.
    /// </summary>
    public string Kennzeichenland => Laenderkennung.Kuerzel(
        Firmenschild.Length > 0 && Firmenland.Length > 0 ? Firmenland : Stand.KennzeichenLand,
        Spielart == SpielArt.American );

    public Lkwbildwunsch Lkwbild => new( (int)Spielart, Stand.LkwMarke, Stand.LkwName );

    public string Vonzeile => Zeile( Stand.VonFirma, Gefahrentext );

    /// <summary>
    /// The arrival clock time is appended only when Ankunftstext is non-empty.
    /// </summary>
    public string Restzeile => ZeigeAnkunft
        ? Uebersetzung.Text( "{0} · {1} Uhr", Streckentext, Ankunftstext )
        : Streckentext;

    public string Nachzeile => Zeile( Stand.NachFirma, Restzeile );

    public string Gefahrentext
    {
        get
        {
            // Nothing is driven yet while the game has not taken up the guided job.
            if( WartetAufsSpiel )
                return "";

            // The tracked driven distance is preferred when known.
            if( _fahrstrecke.Bekannt )
                return Uebersetzung.Text( "{0:N0} km gefahren", _fahrstrecke.Gefahren );

            // Otherwise the driven distance is derived as total minus remaining, floored at 0.
            // Example: 500 total and 380 remaining give 120 km. It stays empty if either value is
            // missing.
            return Gesamtstrecke > 0f && Stand.RestKm > 0f
                ? Uebersetzung.Text( "{0:N0} km gefahren", Math.Max( 0f, Gesamtstrecke - Stand.RestKm ) )
                : "";
        }
    }

    /// <summary>
    /// Joins only non-empty parts with " · ". Example: "" and "120 km gefahren" give "120 km
    /// gefahren", and two empty parts give "".
    /// </summary>
    private static string Zeile( string firma, string zusatz )
        => string.Join( " · ", new[] { firma, zusatz }.Where( teil => teil.Length > 0 ) );

    /// <summary>
    /// The trailer row counts as connected only with a trailer attached and its wear known. The
    /// other three rows only need a game connection.
    /// </summary>
    private void AktualisiereZustand( TelemetrieStand stand )
    {
        bool verbunden = stand.Zustand != TelemetrieZustand.Verbindungsfrei;

        Verschleiss[ 0 ].Setze( stand.VerschleissMotor, verbunden );
        Verschleiss[ 1 ].Setze( stand.VerschleissFahrgestell, verbunden );
        Verschleiss[ 2 ].Setze( stand.VerschleissReifen, verbunden );
        Verschleiss[ 3 ].Setze( stand.VerschleissAnhaenger, verbunden && stand.AnhaengerDran && stand.AnhaengerVerschleissBekannt );
    }

    /// <summary>
    /// Strict greater-than tiers. Example: 600 l gives 100, while exactly 800 l still gives 100 and
    /// 801 l gives 200.
    /// </summary>
    public double TankSchritt => Stand.TankGroesse switch
    {
        > 800f => 200,
        > 400f => 100,
        > 100f => 50,
        _ => 25,
    };

    public string LkwZeile
        => string.Join( " ", new[] { Stand.LkwMarke, Stand.LkwName }.Where( teil => teil.Length > 0 ) );

    /// <summary>
    /// Negative gears are reverse. Example: -2 shows "R2" and 0 shows "N".
    /// </summary>
    public string GangText => Stand.Gang switch
    {
        < 0 => $"R{-Stand.Gang}",
        0 => "N",
        _ => Stand.Gang.ToString(),
    };

    /// <summary>
    /// Picks the label by matching the highest wear value against the engine and then the tyres,
    /// within 0.0001. Any other match uses the chassis label, and 0 or less shows the plain label.
    /// </summary>
    public string VerschleissName
    {
        get
        {
            float aerger = Stand.VerschleissAerger;

            if( aerger <= 0f )
                return Uebersetzung.Text( "Verschleiß" );

            if( Math.Abs( aerger - Stand.VerschleissMotor ) < 0.0001f )
                return Uebersetzung.Text( "Verschleiß · Motor" );

            if( Math.Abs( aerger - Stand.VerschleissReifen ) < 0.0001f )
                return Uebersetzung.Text( "Verschleiß · Reifen" );

            return Uebersetzung.Text( "Verschleiß · Fahrgestell" );
        }
    }

    /// <summary>
    /// Raised by Fuege after every merge of driver lists.
    /// </summary>
    public bool KeineFahrer => Fahrer.Count == 0;

    private readonly IAntiAfkstand? _antiAfk;

    public bool ZeigeAntiAfk => _antiAfk is not null;

    public bool AntiAfkLaeuft => _antiAfk?.Laeuft ?? false;

    public string AntiAfkText => AntiAfkLaeuft
        ? Uebersetzung.Text( "Anti-AFK aktiv" )
        : Uebersetzung.Text( "Anti-AFK aus" );

    /// <summary>
    /// Builds the hint step by step: the base on/off text, then the toggle shortcut if one is set,
    /// then the last action while it runs. Without an anti-AFK service only the base text is
    /// returned.
    /// </summary>
    public string AntiAfkHinweis
    {
        get
        {
            if( _antiAfk is not { } antiAfk )
                return AntiAfkText;

            string text = antiAfk.Kuerzel.Length > 0
                ? Uebersetzung.Text( "{0} · {1} schaltet um", AntiAfkText, antiAfk.Kuerzel )
                : AntiAfkText;

            return AntiAfkLaeuft
                ? Uebersetzung.Text( "{0} · {1}", text, antiAfk.Letztes )
                : text;
        }
    }

    /// <summary>
    /// These names are not in Standwerte, so they are raised here when the anti-AFK service reports
    /// a change.
    /// </summary>
    private void MeldeAntiAfk()
    {
        OnPropertyChanged( nameof( AntiAfkLaeuft ) );
        OnPropertyChanged( nameof( AntiAfkText ) );
        OnPropertyChanged( nameof( AntiAfkHinweis ) );
    }

    [RelayCommand]
    private void SchalteAntiAfk() => _antiAfk?.SchalteUm();

    private readonly INiederlassungsdienst _niederlassungsdienst;
    private readonly INiederlassungsrechte _niederlassungsrechte;
    private readonly INiederlassungsmeldung _niederlassungsmeldungen;

    /// <summary>
    /// Trims brand and model and joins the non-empty parts with a space. Example: " X " and "" give
    /// "X".
    /// </summary>
    private static string AufnahmeFahrzeugname( TelemetrieStand stand )
        => string.Join( " ", new[] { stand.LkwMarke.Trim(), stand.LkwName.Trim() }.Where( teil => teil.Length > 0 ) );

    public string GefahrenerLkwFuerAufnahme => AufnahmeFahrzeugname( Stand );

    /// <summary>
    /// A truck counts as known when any catalogue entry matches by brand and model according to
    /// LkwZuordnung.
    /// </summary>
    private bool GefahrenerImKatalog
        => _alleLkw.Any( fahrzeug => LkwZuordnung.Passt( Stand.LkwMarke, Stand.LkwName, fahrzeug.Marke, fahrzeug.Modell ) );

    /// <summary>
    /// Every condition must hold: the right to add mod trucks, not in a bus company and not in a
    /// bus, a non-empty vehicle name, a catalogue loaded for the current game, and the current
    /// truck missing from it.
    /// </summary>
    public bool ZeigeAufnahme
        => _niederlassungsrechte.DarfModLkwAufnehmen
            && !_niederlassungsrechte.ImBusunternehmen
            && GefahrenerLkwFuerAufnahme.Length > 0
            && !Stand.ImBus
            && _katalogSpiel == (int)Spielart
            && !GefahrenerImKatalog;

    public string Aufnahmetext => GefahrenerLkwFuerAufnahme.Length == 0
        ? ""
        : Uebersetzung.Text( "Du fährst gerade einen {0}. Den kennt die Kaufliste noch nicht.", GefahrenerLkwFuerAufnahme );

    public string Aufnahmehinweis => Modfahrzeugregeln.Hinweis;

    /// <summary>
    /// Brand and model pass through Modfahrzeugregeln.Saeubere before the request is sent.
    /// KannAufnehmen checks the same request for objections.
    /// </summary>
    private Fahrzeugaufnahme Aufnahmewunsch => new(
        (int)Spielart,
        Modfahrzeugregeln.Saeubere( Stand.LkwMarke ),
        Modfahrzeugregeln.Saeubere( Stand.LkwName ) );

    public bool KannAufnehmen
        => ZeigeAufnahme && !_aufnahmeLaedt && Modfahrzeugregeln.Beanstandung( Aufnahmewunsch ) is null;

    /// <summary>
    /// The intake properties are not in Standwerte, so they are raised here, and the command's
    /// CanExecute is refreshed along with them.
    /// </summary>
    private void MeldeAufnahme()
    {
        OnPropertyChanged( nameof( GefahrenerLkwFuerAufnahme ) );
        OnPropertyChanged( nameof( ZeigeAufnahme ) );
        OnPropertyChanged( nameof( Aufnahmetext ) );
        AufnehmenCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Runs on each telemetry update but acts only when the vehicle name changes. The first call
    /// compares against the initial "", so a named truck triggers a load.
    /// </summary>
    private void PruefeAufnahme( TelemetrieStand stand )
    {
        string name = AufnahmeFahrzeugname( stand );

        if( name == _zuletztGesehenAufnahme )
            return;

        _zuletztGesehenAufnahme = name;
        // Not awaited. The task reports its own result through MeldeAufnahme.
        _ = AktualisiereAufnahmekatalogAsync();
    }

    private async Task AktualisiereAufnahmekatalogAsync()
    {
        // Loads only with the right and only when no catalogue exists for the current game.
        // Otherwise it just re-announces. A failed load leaves _katalogSpiel unchanged, so the
        // next change of vehicle name retries.
        if( _niederlassungsrechte.DarfModLkwAufnehmen && _katalogSpiel != (int)Spielart )
        {
            try
            {
                Fahrzeugmarkt markt = await _niederlassungsdienst.MarktAsync( (int)Spielart, CancellationToken.None );
                _alleLkw = markt.Lkw;
                _katalogSpiel = (int)Spielart;
            }
            catch( Exception )
            {
                // Ohne Kaufliste bleibt die Aufnahme ausgeblendet.
            }
        }

        MeldeAufnahme();
    }

    [RelayCommand( CanExecute = nameof( KannAufnehmen ) )]
    private async Task AufnehmenAsync()
    {
        // The request is captured before any await, so telemetry arriving during the call cannot
        // change what is sent.
        Fahrzeugaufnahme wunsch = Aufnahmewunsch;
        _aufnahmeLaedt = true;
        MeldeAufnahme();

        try
        {
            Kauffahrzeug neu = await _niederlassungsdienst.LkwAufnehmenAsync( wunsch, CancellationToken.None );
            // Appending the new entry locally makes GefahrenerImKatalog true without reloading, so
            // the intake offer disappears at the next MeldeAufnahme.
            _alleLkw = [ .. _alleLkw, neu ];
            _niederlassungsmeldungen.Erfolg( Uebersetzung.Text( "{0} steht jetzt in der Kaufliste, {1}.", neu.Kennung, neu.Preistext ) );
        }
        catch( Exception e )
        {
            _niederlassungsmeldungen.Fehler( e.Message );
        }
        finally
        {
            // Reset in finally, so a failed request re-enables the command as well.
            _aufnahmeLaedt = false;
            MeldeAufnahme();
        }
    }

    private readonly ISpielstandleger? _spielstand;

    public ObservableCollection<Spielstandwahl> Spielstaende { get; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor( nameof( KannInsSpielLegen ) )]
    [NotifyCanExecuteChangedFor( nameof( InsSpielLegenCommand ) )]
    [NotifyCanExecuteChangedFor( nameof( MitEigenemAnhaengerCommand ) )]
    private Spielstandwahl? _gewaehlterSpielstand;

    /// <summary>
    /// Offered only with a save-game writer and a current plan stage that is loaded.
    /// </summary>
    public bool ZeigeInsSpielLegen =>
        _spielstand is not null && Dispoplan.Jetzt is { Beladen: true };

    [ObservableProperty]
    [NotifyPropertyChangedFor( nameof( KannInsSpielLegen ) )]
    [NotifyPropertyChangedFor( nameof( KannSpielstaendeLesen ) )]
    [NotifyCanExecuteChangedFor( nameof( InsSpielLegenCommand ) )]
    [NotifyCanExecuteChangedFor( nameof( MitEigenemAnhaengerCommand ) )]
    [NotifyCanExecuteChangedFor( nameof( SpielstaendeLesenCommand ) )]
    [NotifyCanExecuteChangedFor( nameof( SofortLegenCommand ) )]
    private bool _legtInsSpiel;

    public bool KannInsSpielLegen => ZeigeInsSpielLegen && !LegtInsSpiel && GewaehlterSpielstand is not null;

    [ObservableProperty]
    private string _spielstandmeldung = "";

    public bool KannSpielstaendeLesen => ZeigeInsSpielLegen && !LegtInsSpiel;

    public bool KannSofortLegen => ZeigeInsSpielLegen && !LegtInsSpiel;

    [RelayCommand( CanExecute = nameof( KannSofortLegen ) )]
    private async Task SofortLegenAsync()
    {
        // The stage is read when the command runs. Without a writer or a current stage nothing
        // happens.
        if( _spielstand is null || Dispoplan.Jetzt is not { } etappe )
            return;

        LegtInsSpiel = true;
        Spielstandmeldung = Uebersetzung.Text( "Die App legt die Fahrt ins Spiel." );

        try
        {
            // The waiting text is replaced by the text the writer returns.
            Spielstandmeldung = await _spielstand.LegeSofortAsync( etappe.Id, Stand.AnhaengerDran );
        }
        finally
        {
            LegtInsSpiel = false;
        }
    }

    [RelayCommand( CanExecute = nameof( KannSpielstaendeLesen ) )]
    private async Task SpielstaendeLesenAsync()
    {
        if( _spielstand is null )
            return;

        LegtInsSpiel = true;

        try
        {
            IReadOnlyList<Spielstandwahl> staende = await _spielstand.SpielstaendeAsync( Dispoplan.Spiel == 1 );

            // Cleared and refilled rather than replaced, so bindings to Spielstaende keep the same
            // collection instance.
            Spielstaende.Clear();

            foreach( Spielstandwahl stand in staende )
                Spielstaende.Add( stand );

            // Records which game the list belongs to, so HoleSpielstaende does not read it again
            // for the same game.
            _spielstaendeFuer = Dispoplan.Spiel;
            // Preselects the first entry. An empty list leaves null, which keeps KannInsSpielLegen
            // false.
            GewaehlterSpielstand = Spielstaende.FirstOrDefault();
            Spielstandmeldung = Spielstaende.Count == 0
                ? Uebersetzung.Text( "Kein Spielstand gefunden. Speichere im Spiel einmal und lies die Liste neu ein." )
                : Uebersetzung.Text( "Wähle den Stand, in den die Fahrten sollen. Am besten den, den du zuletzt gespeichert hast." );
        }
        finally
        {
            LegtInsSpiel = false;
        }
    }

    [RelayCommand( CanExecute = nameof( KannInsSpielLegen ) )]
    private async Task MitEigenemAnhaengerAsync()
    {
        if( _spielstand is not { } stand
            || GewaehlterSpielstand is not { } gewaehlt
            || Dispoplan.Jetzt is not { } etappe )
        {
            return;
        }

        LegtInsSpiel = true;
        Spielstandmeldung = Uebersetzung.Text( "Die App schreibt die Fahrt als deinen Auftrag in {0}.", gewaehlt.Anzeige );

        try
        {
            // Writes only the current stage into the chosen save, and the result text replaces the
            // waiting message.
            Spielstandmeldung = await stand.LegeEigenAsync( gewaehlt, etappe.Id );
        }
        finally
        {
            LegtInsSpiel = false;
        }
    }

    [RelayCommand( CanExecute = nameof( KannInsSpielLegen ) )]
    private async Task InsSpielLegenAsync()
    {
        if( _spielstand is not { } stand || GewaehlterSpielstand is not { } gewaehlt )
            return;

        LegtInsSpiel = true;
        Spielstandmeldung = Uebersetzung.Text( "Die App schreibt die Fahrten in {0}.", gewaehlt.Anzeige );

        try
        {
            // Writes without a stage id, unlike SofortLegenAsync and MitEigenemAnhaengerAsync.
            Spielstandmeldung = await stand.LegeAsync( gewaehlt );
        }
        finally
        {
            LegtInsSpiel = false;
        }
    }

    /// <summary>
    /// Reads automatically at most once per game and never while a write or read is running.
    /// </summary>
    private void HoleSpielstaende()
    {
        if( !ZeigeInsSpielLegen || LegtInsSpiel || _spielstaendeFuer == Dispoplan.Spiel )
            return;

        _ = SpielstaendeLesenAsync();
    }

    /// <summary>
    ///     Welches Spiel die abgerufene Standliste meint.
    /// </summary>
    private int? _spielstaendeFuer;

    private readonly IDispoplanquelle? _dispoplan;

    /// <summary>
    /// Without a plan source the empty Keiner plan is used, so the plan properties never see null.
    /// </summary>
    private MibeNix.Contracts.Dispo.Dispoplan Dispoplan
        => _dispoplan?.Plan ?? MibeNix.Contracts.Dispo.Dispoplan.Keiner;

    public bool ZeigeDispoplan => Dispoplan.HatEtappe;

    /// <summary>Dann gibt es nichts anzuzeigen – weder Dispoplan noch Bustour.</summary>
    public bool KeinPlan => !ZeigeDispoplan && !ZeigeBustour;

    private readonly ILinienleger? _linienleger;

    [ObservableProperty]
    [NotifyPropertyChangedFor( nameof( ZeigeBustour ) )]
    [NotifyPropertyChangedFor( nameof( KeinPlan ) )]
    [NotifyPropertyChangedFor( nameof( Bustourstrecke ) )]
    [NotifyPropertyChangedFor( nameof( Bustourfrist ) )]
    private Buslinienplan? _bustour;

    /// <summary>
    /// The dispatch plan takes precedence, and the bus tour shows only when no plan stage exists.
    /// </summary>
    public bool ZeigeBustour => Bustour is not null && !ZeigeDispoplan;

    public string Bustourstrecke => Bustour?.Strecke ?? "";

    public string Bustourfrist => Bustour?.Statustext ?? "";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor( nameof( BustourInsSpielCommand ) )]
    private bool _bustourLegtGerade;

    [ObservableProperty]
    [NotifyPropertyChangedFor( nameof( HatBustourmeldung ) )]
    private string _bustourmeldung = "";

    public bool HatBustourmeldung => Bustourmeldung.Length > 0;

    private bool KannBustourLegen() => Bustour is not null && !BustourLegtGerade;

    [RelayCommand( CanExecute = nameof( KannBustourLegen ) )]
    private async Task BustourInsSpielAsync()
    {
        // Bustour is read again after the guard, so the tour in place at the time of the click is
        // the one written.
        if( _linienleger is not { } leger || Bustour is not { } bustour )
            return;

        BustourLegtGerade = true;
        Bustourmeldung = Uebersetzung.Text( "Die App legt deine Tour ins Spiel." );

        try
        {
            Bustourmeldung = await leger.LegeAsync( bustour );
        }
        catch( ApiException e )
        {
            Bustourmeldung = e.Message;
        }
        finally
        {
            BustourLegtGerade = false;
        }
    }

    /// <summary>
    ///     Holt die offene Tour. Schlägt das fehl, gibt es keine.
    /// </summary>
    private async Task LadeBustourAsync()
    {
        // Called from the constructor and on every change event without being awaited. An
        // ApiException clears the tour instead of escaping.
        if( _linienleger is null )
            return;

        try
        {
            Bustour = await _linienleger.NaechsteTourAsync();
        }
        catch( ApiException )
        {
            Bustour = null;
        }

        // The generated Bustour setter does not refresh this command, so it is refreshed by hand
        // after each load.
        BustourInsSpielCommand.NotifyCanExecuteChanged();
    }


    public string Dispofracht => Dispoplan.Fracht;
    public string Dispojetzt => Dispoplan.Jetzttext;
    public string Dispodanach => Dispoplan.Danachtext;
    public string Dispofortschritt => Dispoplan.Fortschrittstext;
    public string Dispofaellig => Dispoplan.Faelligtext;

    /// <summary>
    /// Raised when the plan source changes. It re-announces every plan-dependent name, refreshes
    /// all four save-game commands, clears the old message and may trigger an automatic read of
    /// saves.
    /// </summary>
    private void MeldeDispoplan()
    {
        OnPropertyChanged( nameof( ZeigeDispoplan ) );
        OnPropertyChanged( nameof( ZeigeDispoeinblendung ) );
        OnPropertyChanged( nameof( KeinPlan ) );
        OnPropertyChanged( nameof( ZeigeBustour ) );
        OnPropertyChanged( nameof( Dispofracht ) );
        OnPropertyChanged( nameof( Dispojetzt ) );
        OnPropertyChanged( nameof( Dispodanach ) );
        OnPropertyChanged( nameof( Dispofortschritt ) );
        OnPropertyChanged( nameof( Dispofaellig ) );
        OnPropertyChanged( nameof( ZeigeDispoerkennung ) );
        OnPropertyChanged( nameof( DispoErkannt ) );
        OnPropertyChanged( nameof( Dispoerkennung ) );
        OnPropertyChanged( nameof( Planstrecke ) );
        OnPropertyChanged( nameof( HatDanach ) );
        OnPropertyChanged( nameof( ZeigeInsSpielLegen ) );
        OnPropertyChanged( nameof( KannInsSpielLegen ) );
        OnPropertyChanged( nameof( KannSpielstaendeLesen ) );
        InsSpielLegenCommand.NotifyCanExecuteChanged();
        MitEigenemAnhaengerCommand.NotifyCanExecuteChanged();
        SpielstaendeLesenCommand.NotifyCanExecuteChanged();
        SofortLegenCommand.NotifyCanExecuteChanged();

        Spielstandmeldung = "";

        HoleSpielstaende();
    }

    public bool ZeigeDispoerkennung => Dispoplan.HatErkennung;
    public bool DispoErkannt => Dispoplan.Erkannt;
    public string Dispoerkennung => Dispoplan.Erkennungstext;

    /// <summary>
    /// A second row exists only when Planstrecke has more than one entry.
    /// </summary>
    public bool HatDanach => Planstrecke.Count > 1;

    /// <summary>
    /// The chain view shows at most three trips.
    /// </summary>
    private const int HoechstensFahrten = 3;

    public IReadOnlyList<Planabschnitt> Planstrecke
    {
        get
        {
            if( Dispoplan.Jetzt is not { } jetzt )
                return Array.Empty<Planabschnitt>();

            Planfahrt[]? kette = Dispoplan.Kette;

            // With a chain, each of the first three trips becomes a row. Only row 0 gets the
            // current km text and the recognised flag. Labels run "jetzt", "danach", then "Fahrt
            // n", so index 2 shows "Fahrt 3".
            if( kette is { Length: > 0 } )
            {
                List<Planabschnitt> alle = new();

                alle.AddRange( kette
                    .Take( HoechstensFahrten )
                    .Select( ( fahrt, stelle ) => new Planabschnitt(

                        fahrt.Beladen ? fahrt.Fracht : Uebersetzung.Text( "Leerfahrt" ),
                        fahrt.Beladen ? Uebersetzung.Text( "{0:0.#} t", fahrt.Tonnen ) : "",
                        Disporegeln.Ort( fahrt.Von, fahrt.VonFirma ),
                        Disporegeln.Ort( fahrt.Nach, fahrt.NachFirma ),
                        stelle == 0 ? jetzt.Kmtext : "",
                        fahrt.Beladen,
                        stelle == 0 && Dispoplan.Erkannt,
                        stelle switch
                        {
                            0 => Uebersetzung.Text( "jetzt" ),
                            1 => Uebersetzung.Text( "danach" ),
                            _ => Uebersetzung.Text( "Fahrt {0}", stelle + 1 ),
                        } ) ) );

                return alle;
            }
            else
            {
                // Without a chain, the current stage and, if present, the next one are shown. Only
                // the current row can be flagged as recognised.
                List<Planabschnitt> alte = new() { Abschnitt( jetzt, Dispoplan.Erkannt, Uebersetzung.Text( "jetzt" ) ) };
                if( Dispoplan.Danach is { } danach )
                    alte.Add( Abschnitt( danach, false, Uebersetzung.Text( "danach" ) ) );
                return alte;
            }
        }
    }

    /// <summary>
    /// The cargo name comes from the plan's freight text with a trailing tonnage removed, because
    /// the tonnage goes in its own column.
    /// </summary>
    private Planabschnitt Abschnitt( Etappe etappe, bool faehrt, string merke ) => new(
        etappe.Beladen ? OhneTonnen( Dispoplan.Fracht ) : Uebersetzung.Text( "Leerfahrt" ),

        etappe.Beladen ? Uebersetzung.Text( "{0:0.#} t", etappe.Tonnen ) : "",
        Disporegeln.Ort( etappe.Von, etappe.VonFirma ),
        Disporegeln.Ort( etappe.Nach, etappe.NachFirma ),
        etappe.Kmtext, etappe.Beladen, faehrt, merke );

    /// <summary>
    /// Cuts at the last ", " when the text ends in " t". Example: "Holz, Bretter, 12 t" gives
    /// "Holz, Bretter". "Holz" is returned unchanged, as is a text whose only comma is at index 0.
    /// </summary>
    private static string OhneTonnen( string text )
    {
        int komma = text.LastIndexOf( ", ", StringComparison.Ordinal );

        return komma > 0 && text.EndsWith( " t", StringComparison.Ordinal)
            ? text[ ..komma ]
            : text;
    }

    public IFahrtfensterlage? Fensterlage { get; }

    [ObservableProperty]
    private bool _dispokarteZu;

    [ObservableProperty]
    private bool _anzeigeOffen;

    [RelayCommand]
    private void OeffneAnzeige() => AnzeigeOffen = true;

    /// <summary>
    /// Holds the column split, the hidden tiles and the classic-view flag. Every change is written
    /// through Fensterlage.
    /// </summary>
    private Navilage _navilage = Naviansicht.Anfang;

    public IReadOnlyList<Naviteil> Naviteile { get; } = Array.Empty<Naviteil>();

    /// <summary>
    /// Pending widths from the two column setters. They stay null until both have reported.
    /// </summary>
    private double? _linksGezogen;
    private double? _rechtsGezogen;

    /// <summary>
    /// A key with no matching tile counts as shown.
    /// </summary>
    private bool Zeigt( string schluessel )
        => Naviteile.FirstOrDefault( teil => teil.Schluessel == schluessel )?.An ?? true;

    public bool ZeigeNaviAuftrag => Zeigt( "auftrag" );

    public bool ZeigeNaviDispo => Zeigt( "dispo" );

    public bool ZeigeDispokasten
    {
        get => ZeigeNaviDispo;
        // Writes only into the tile whose key is "dispo". If there is none, the value is dropped.
        set
        {
            if( Naviteile.FirstOrDefault( teil => teil.Schluessel == "dispo" ) is { } teil )
                teil.An = value;
        }
    }

    public bool ZeigeDispoeinblendung => ZeigeDispoplan && ZeigeDispokasten;

    /// <summary>
    /// Constant true, so ZeigeNaviKacheln and ZeigeNaviRechts also always evaluate true.
    /// </summary>
    public bool ZeigeNaviTacho => true;

    public bool ZeigeNaviTank => Zeigt( "tank" );

    public bool ZeigeNaviFahrzeug => Zeigt( "fahrzeug" );

    public bool ZeigeNaviZustand => Zeigt( "zustand" );

    public bool ZeigeNaviKacheln => ZeigeNaviTacho || ZeigeNaviTank || ZeigeNaviFahrzeug || ZeigeNaviZustand;

    public bool ZeigeNaviRechts => ZeigeNaviTacho || ZeigeNaviTank || ZeigeNaviZustand;

    public double NaviLinks
    {
        get => ZeigeNaviRechts ? _navilage.Anteil : 1d;
        // Both column setters feed MerkeSpalte. One width alone does not change the split.
        set => MerkeSpalte( value, null );
    }

    public double NaviRechts
    {
        get => ZeigeNaviRechts ? 1d - _navilage.Anteil : 0d;
        set => MerkeSpalte( null, value );
    }

    public double NaviTrenner => ZeigeNaviRechts ? 12 : 0;

    public double RechteMindestbreite => ZeigeNaviRechts ? 300 : 0;

    /// <summary>
    ///     Beide Spalten melden ihre Breite; erst wenn beide da sind, wird
    ///     der Anteil gemerkt.
    /// </summary>
    private void MerkeSpalte( double? links, double? rechts )
    {
        // When the right column is not shown there is no split to store.
        if( !ZeigeNaviRechts )
            return;

        if( links is { } neuLinks )
            _linksGezogen = neuLinks;

        if( rechts is { } neuRechts )
            _rechtsGezogen = neuRechts;

        // Waits until both widths are present and their sum is positive. This also avoids dividing
        // by zero.
        if( _linksGezogen is not { } linksBreite
            || _rechtsGezogen is not { } rechtsBreite
            || linksBreite + rechtsBreite <= 0d )
        {
            return;
        }

        // Both pending values are cleared so the next split needs a fresh pair. Example: 600 left
        // and 400 right give 0.6, which Naviansicht.Begrenze then limits.
        _linksGezogen = null;
        _rechtsGezogen = null;
        _navilage = _navilage with { Anteil = Naviansicht.Begrenze( linksBreite / (linksBreite + rechtsBreite) ) };
        Fensterlage?.MerkeNavilage( Naviansicht.Schreib( _navilage ) );
    }

    /// <summary>
    /// Rebuilds the hidden set from every tile that is off, stores the layout and re-raises every
    /// visibility and width property that depends on the tiles.
    /// </summary>
    private void NaviteilGeaendert()
    {
        _navilage = _navilage with
        {
            Aus = Naviteile.Where( teil => !teil.An ).Select( teil => teil.Schluessel ).ToHashSet()
        };
        Fensterlage?.MerkeNavilage( Naviansicht.Schreib( _navilage ) );

        foreach( string name in new[]
        {
            nameof( ZeigeNaviAuftrag ), nameof( ZeigeNaviDispo ), nameof( ZeigeDispokasten ),
            nameof( ZeigeDispoeinblendung ), nameof( ZeigeNaviTank ), nameof( ZeigeNaviFahrzeug ),
            nameof( ZeigeNaviZustand ), nameof( ZeigeNaviKacheln ), nameof( ZeigeNaviRechts ),
            nameof( NaviLinks ), nameof( NaviRechts ), nameof( NaviTrenner ), nameof( RechteMindestbreite ),
        } )
        {
            OnPropertyChanged( name );
        }
    }

    /// <summary>
    /// A first manoeuvre more than 3000 m away switches the sign to "follow the route".
    /// </summary>
    private const float FolgenAbMeter = 3_000f;

    [ObservableProperty]
    [NotifyPropertyChangedFor( nameof( NaviHatRoute ) )]
    [NotifyPropertyChangedFor( nameof( Navilinie ) )]
    [NotifyPropertyChangedFor( nameof( NaviAusDemSpiel ) )]
    [NotifyPropertyChangedFor( nameof( Navihinweis ) )]
    [NotifyPropertyChangedFor( nameof( Naviabschnitte ) )]
    [NotifyPropertyChangedFor( nameof( Naviart ) )]
    [NotifyPropertyChangedFor( nameof( Naviweite ) )]
    [NotifyPropertyChangedFor( nameof( Navitext ) )]
    [NotifyPropertyChangedFor( nameof( Navidanach ) )]
    [NotifyPropertyChangedFor( nameof( NaviAnkunftSpiel ) )]
    [NotifyPropertyChangedFor( nameof( Navitafel ) )]
    [NotifyPropertyChangedFor( nameof( Navistrassen ) )]
    private Navistand _navi = Navistand.Leer;

    private IReadOnlyList<Naviabschnitt> _naviabschnitte = Array.Empty<Naviabschnitt>();

    /// <summary>
    /// The toolkit calls this after the field is set but before the change notifications, so
    /// Naviabschnitte is already fresh when dependants such as Navitext are read.
    /// </summary>
    partial void OnNaviChanged( Navistand value )
        => _naviabschnitte = Navitexte.Abschnitte( value.Hinweise, value.Restmeter );

    [ObservableProperty]
    [NotifyPropertyChangedFor( nameof( ZeigeNavi ) )]
    [NotifyPropertyChangedFor( nameof( KannNaviZeigen ) )]
    private bool _naviFrei;

    /// <summary>
    /// Forwards the enabled state to the navigation source if there is one.
    /// </summary>
    partial void OnNaviFreiChanged( bool value )
    {
        if( _naviquelle is not null )
            _naviquelle.An = value;
    }

    public bool NaviHatRoute => Navi.HatRoute;

    public IReadOnlyList<double> Navilinie => Navi.Linie;

    public IReadOnlyList<Kartenlinie> Navistrassen => Navi.Strassen;
    public bool NaviAusDemSpiel => Navi.AusDemSpiel;

    public string Navihinweis => Navi.Hinweis;

    public IReadOnlyList<Naviabschnitt> Naviabschnitte => _naviabschnitte;

    /// <summary>
    /// The type of the first manoeuvre, or null when there are no hints.
    /// </summary>
    public Manoeverart? Naviart
        => Navi.Hinweise.Count > 0 ? Navi.Hinweise[ 0 ].Art : null;

    public string Naviweite => Naviabschnitte.Count > 0 ? Naviabschnitte[ 0 ].Weite : "";
    public string Navitext => Naviabschnitte.Count > 0 ? Naviabschnitte[ 0 ].Text : "";
    /// <summary>
    /// The second section as its text, a comma and its distance, or empty when there is at most one
    /// section.
    /// </summary>
    public string Navidanach => Naviabschnitte.Count > 1
        ? Naviabschnitte[ 1 ].Text + ", " + Naviabschnitte[ 1 ].Weite
        : "";

    /// <summary>
    /// Game minutes plus the remaining seconds in whole minutes, truncated. Example: 600 minutes
    /// and 150 s remaining give 602. A game time of 0 gives an empty text.
    /// </summary>
    public string NaviAnkunftSpiel => Navi.HatRoute && Stand.SpielMinuten > 0
        ? Navitexte.Spielzeit( Stand.SpielMinuten + (long)(Navi.Restsekunden / 60f) )
        : "";

    public static string OhneNaviziel => Uebersetzung.Text( "Im Spiel ist kein Navi-Ziel gesetzt." );

    /// <summary>
    /// Navigation is unavailable in the American game even when it is enabled.
    /// </summary>
    private bool NaviMoeglich => NaviFrei && Spielart != SpielArt.American;

    /// <summary>
    /// Exactly one of ZeigeNavi and KannNaviZeigen is true when navigation is possible, depending
    /// on the classic flag.
    /// </summary>
    public bool ZeigeNavi => NaviMoeglich && !_navilage.Klassisch;
    public bool KannNaviZeigen => NaviMoeglich && _navilage.Klassisch;

    [RelayCommand]
    private void WechsleNaviansicht()
    {
        // Toggles the classic view and stores it, so the choice persists through Fensterlage.
        _navilage = _navilage with { Klassisch = !_navilage.Klassisch };
        Fensterlage?.MerkeNavilage( Naviansicht.Schreib( _navilage ) );
        OnPropertyChanged( nameof( ZeigeNavi ) );
        OnPropertyChanged( nameof( KannNaviZeigen ) );
    }

    /// <summary>
    ///     Klappt den Kasten in der Fahrt zu und wieder auf.
    /// </summary>
    [RelayCommand]
    private void KlappeDispokarte( ) => DispokarteZu = !DispokarteZu;

    private readonly INavi? _naviquelle;

    public bool ZeigeNaviansagen => _naviquelle is not null;

    public string Naviansagetext => _naviquelle is { Ansagen: true }
        ? Uebersetzung.Text( "Ansagen an" )
        : Uebersetzung.Text( "Ansagen aus" );

    [RelayCommand]
    private void WechsleNaviansagen()
    {
        if( _naviquelle is null )
            return;

        // The flag lives in the navigation source, and only the label is re-raised here.
        _naviquelle.Ansagen = !_naviquelle.Ansagen;
        OnPropertyChanged( nameof( Naviansagetext ) );
    }

    public static string Routefolgen => Uebersetzung.Text( "Der Route folgen" );

    /// <summary>
    /// Compares the route's remaining metres with the first hint's remaining metres. Example: 10000
    /// against 6000 leaves 4000, which exceeds 3000, so follow mode applies.
    /// </summary>
    private bool NaviFolgt =>
        NaviHatRoute
        && Navi.Hinweise.Count > 0
        && Navi.Restmeter - Navi.Hinweise[ 0 ].Restmeter > FolgenAbMeter;

    public bool Busfahrzeug
        => Busfahrt || Busmodelle.IstBusname( Stand.LkwMarke, Stand.LkwName );

    /// <summary>
    /// In follow mode there is no arrow, the main text asks to follow the route and the next
    /// manoeuvre moves to the second line. A route that does not come from the game shows its own
    /// hint. Without a route, the hint or the "no target" text shows.
    /// </summary>
    public Navitafel Navitafel => new(
        Busfahrzeug ? "bus" : "lkw",
        Navitexte.Pfeil( NaviFolgt ? null : NaviHatRoute ? Naviart : null ),
        NaviHatRoute ? Naviweite : "",

        NaviHatRoute && !NaviAusDemSpiel
            ? Navihinweis
            : NaviFolgt
                ? Routefolgen
                : NaviHatRoute
                    ? Navitext
                    : Navihinweis.Length > 0
                        ? Navihinweis
                        : OhneNaviziel,
        NaviFolgt
            ? Navitext
            : NaviHatRoute
                ? Navidanach
                : "",

        Stand.Tempo,
        Stand.TempoLimit,
        Stand.NachStadt,
        NaviAnkunftSpiel,
        NaviHatRoute ? Ankunftstext : "");

    [ObservableProperty]
    [NotifyPropertyChangedFor( nameof( Ankunftstext ) )]
    [NotifyPropertyChangedFor( nameof( ZeigeAnkunft ) )]
    [NotifyPropertyChangedFor( nameof( Nachzeile ) )]
    [NotifyPropertyChangedFor( nameof( Restzeile ) )]
    private DateTime? _ankunft;

    /// <summary>
    /// An empty text means no arrival is known, which hides it in Restzeile and on the sign.
    /// </summary>
    public string Ankunftstext => Ankunftszeit.Uhrzeit( Ankunft );

    public bool ZeigeAnkunft => Ankunftstext.Length > 0;

    [ObservableProperty]
    private string _restdauer = "";

    /// <summary>
    /// How long an unrecorded game job must last before the warning shows.
    /// </summary>
    public static readonly TimeSpan WarnungAb = TimeSpan.FromSeconds( 12 );

    private readonly ISpielstart _starter;
    private readonly IFahrtsitzung _sitzung;
    private readonly IAuftragssteuerung _steuerung;
    private readonly IFahrerquelle[] _quellen;

    /// <summary>
    /// These trackers are fed only in Uebernimm and RechneAnkunft, and each is reset when no job
    /// runs.
    /// </summary>
    private readonly Fahrtschnitt _schnitt = new();
    private readonly Streckenmerker _strecke = new();
    private readonly Fahrstrecke _fahrstrecke = new();

    /// <summary>
    /// Order matters. Sources are wired and driver lists merged first, then the current telemetry
    /// is applied once, and the telemetry event is subscribed last, so the initial state is not
    /// applied twice by the constructor.
    /// </summary>
    public FahrtViewModel(
        ITelemetriequelle telemetrie,
        ISpielstart starter,
        IFahrtsitzung sitzung,
        IAuftragssteuerung steuerung,
        IEnumerable<IFahrerquelle> quellen,
        INiederlassungsdienst niederlassungsdienst,
        INiederlassungsrechte niederlassungsrechte,
        INiederlassungsmeldung niederlassungsmeldungen,
        IAntiAfkstand? antiAfk = null,
        IFahrtfensterlage? fensterlage = null,
        IDispoplanquelle? dispoplan = null,
        ISpielstandleger? spielstand = null,
        IPannenhilfe? pannenhilfe = null,
        ITakt? uhrtakt = null,
        ILinienleger? linienleger = null,
        INavi? navi = null )
    {
        _linienleger = linienleger;

        _naviquelle = navi;

        if( _naviquelle is not null )
        {
            Navi = _naviquelle.Stand;
            // Navigation updates may arrive on another thread, so they are posted to the UI
            // context before Navi is set.
            _naviquelle.Geaendert += stand => AufOberflaeche( () => Navi = stand );
        }

        if( _linienleger is not null )
        {
            // Each change reloads the tour on the UI context. The first load starts immediately
            // without being awaited.
            _linienleger.Geaendert += () => AufOberflaeche( () => LadeBustourAsync() );
            LadeBustourAsync();
        }

        _uhrtakt = uhrtakt;
        // Arms the first minute tick right away if a timer is provided.
        StelleUhr();

        Fensterlage = fensterlage;
        _navilage = Naviansicht.Lies( fensterlage?.Navilage() );

        List<Naviteil> teile = new();
        // Each tile starts on unless its key is in the stored hidden set, and each is given
        // NaviteilGeaendert as its change callback.
        teile.AddRange( Naviansicht.Teile
            .Select( teil => new Naviteil( teil.Schluessel, teil.Name, !_navilage.Aus.Contains( teil.Schluessel ), NaviteilGeaendert ) ) );

        Naviteile = teile;
        Pannenhilfe = pannenhilfe;
        _dispoplan = dispoplan;
        _spielstand = spielstand;
        _starter = starter;
        _sitzung = sitzung;
        _steuerung = steuerung;
        // The sources are copied once, so later enumeration of the argument has no effect.
        _quellen = quellen.ToArray();
        _niederlassungsdienst = niederlassungsdienst;
        _niederlassungsrechte = niederlassungsrechte;
        _niederlassungsmeldungen = niederlassungsmeldungen;
        _antiAfk = antiAfk;

        if( _antiAfk is not null )
            _antiAfk.Geaendert += () => AufOberflaeche( MeldeAntiAfk );

        // The job control is required, so its subscription is unconditional.
        _steuerung.Gewechselt += () => AufOberflaeche( MeldeSteuerung );

        if( _dispoplan is not null )
            _dispoplan.Geaendert += () => AufOberflaeche( MeldeDispoplan );

        Ets2Installiert = starter.Ets2Installiert;
        AtsInstalliert = starter.AtsInstalliert;
        TruckersMpInstalliert = starter.TruckersMpInstalliert;

        foreach( IFahrerquelle quelle in _quellen )
        {
            IFahrerquelle laufende = quelle;

            // The closure captures this source, so each update is stored under the source that
            // sent it.
            laufende.Geaendert += staende =>
                AufOberflaeche( () => Uebernimm( laufende, staende ) );

            // Seeds the merge with what each source already knows, so Mische has data before any
            // event.
            _gemeldet[ laufende ] = laufende.Bekannt;

            // Sources start only when a user is signed in, and the start is not awaited.
            if( _sitzung.Nutzer is { } fahrtNutzer )
                laufende.StarteAsync( fahrtNutzer );
        }

        Mische();
        Uebernimm( telemetrie.Stand );

        telemetrie.Geaendert += stand => AufOberflaeche( () => Uebernimm( stand ) );
    }

    private readonly Dictionary<IFahrerquelle, IReadOnlyList<FahrerStand>> _gemeldet = new();

    /// <summary>
    /// Replaces this source's latest list and rebuilds both driver collections from all sources.
    /// </summary>
    private void Uebernimm( IFahrerquelle quelle, IReadOnlyList<FahrerStand> staende )
    {
        _gemeldet[ quelle ] = staende;

        Mische();
    }

    private void Mische()
    {
        // Collects the user ids reported by priority sources. Example: a priority source reports 7
        // and another source reports 7 and 9, so 7 is taken from the priority source and 9 from
        // the other.
        HashSet<int> vorrangig = _gemeldet
            .Where( paar => paar.Key.Vorrangig )
            .SelectMany( paar => paar.Value )
            .Select( stand => stand.UserId )
            .ToHashSet();

        List<FahrerStand> alleStaende = new();

        foreach( var (quelle, staende) in _gemeldet )
            foreach( FahrerStand stand in staende )
                if( quelle.Vorrangig || !vorrangig.Contains( stand.UserId ) )
                    alleStaende.Add( stand );

        Fuege(
            alleStaende.Select( stand => (stand.UserId, stand) ),
            alleStaende.Select( stand => stand.UserId ) );
    }

    private void Fuege( IEnumerable<(int UserId, FahrerStand Stand)> staende, IEnumerable<int> bekannt )
    {
        // With no signed-in user, 0 is treated as the own id.
        int ich = _sitzung.Nutzer?.Id ?? 0;
        HashSet<int> behalten = bekannt.ToHashSet();
        var alleStaende = staende.ToList();

        // Fahrer leaves out the own user, while Kartenfahrer keeps everyone. The same kept set
        // decides removals for both lists.
        bool gewechselt = Gleiche(
            Fahrer,
            alleStaende.Where( paar => paar.UserId != ich ),
            id => id != ich && behalten.Contains( id ) );

        bool karteGewechselt = Gleiche( Kartenfahrer, alleStaende, behalten.Contains );
        OnPropertyChanged( nameof( KeineFahrer ) );

        // The event fires only when either collection actually changed.
        if( gewechselt || karteGewechselt )
            FahrerGeaendert?.Invoke();
    }

    /// <summary>
    ///     Meldet, dass sich die Fahrerlisten geändert haben.
    /// </summary>
    public event Action? FahrerGeaendert;

    /// <summary>
    /// First removes entries whose id is no longer kept, then adds new ids or replaces changed ones
    /// in place, so their position stays. It reports whether anything was removed, added or
    /// replaced.
    /// </summary>
    private static bool Gleiche(
        ObservableCollection<FahrerStand> ziel,
        IEnumerable<(int UserId, FahrerStand Stand)> staende,
        Func<int, bool> bleibt )
    {
        bool gewechselt = false;

        foreach( FahrerStand fort in ziel.ToList() )
            if( !bleibt( fort.UserId ) )
                gewechselt |= ziel.Remove( fort );

        foreach( var (userId, stand) in staende )
        {
            FahrerStand? vorhanden = ziel.FirstOrDefault( f => f.UserId == userId );
            if( vorhanden is null )
                ziel.Add( stand );
            else if( !Fahrerabgleich.Gleicht( vorhanden, stand ) )
                ziel[ ziel.IndexOf( vorhanden ) ] = stand;
            else
                continue;

            gewechselt = true;
        }

        return gewechselt;
    }

    public bool Ets2Installiert { get; }
    public bool AtsInstalliert { get; }
    public bool TruckersMpInstalliert { get; }

    public IPannenhilfe? Pannenhilfe { get; }

    [RelayCommand]
    private void StarteEts2() => Starte( _starter.StarteEts2 );

    [RelayCommand]
    private void StarteAts() => Starte( _starter.StarteAts );

    [RelayCommand]
    private void StarteTruckersMp() => Starte( _starter.StarteTruckersMp );

    [ObservableProperty]
    private string _startFehler = "";

    /// <summary>
    /// A successful start clears an earlier error. A thrown exception becomes the visible error
    /// text instead of escaping the command.
    /// </summary>
    private void Starte( Action los )
    {
        try { los(); StartFehler = ""; }
        catch( Exception e ) { StartFehler = Uebersetzung.Text( "Start fehlgeschlagen: {0}", e.Message ); }
    }


    public bool ZeigeSteuerung => _steuerung.Laeuft;
    public bool AuftragPausiert => _steuerung.Pausiert;
    public bool AuftragLaeuftWeiter => ZeigeSteuerung && !AuftragPausiert;

    /// <summary>
    /// Paused by hand, paused for lack of a connection and paused because the game reports no job
    /// each get their own text. Otherwise recording is reported.
    /// </summary>
    public string Steuerungstext => AuftragPausiert
        ? _steuerung.VonHand
            ? Uebersetzung.Text( "Pausiert, es wird nichts mitgezählt." )
            : Zustand == TelemetrieZustand.Verbindungsfrei
                ? Uebersetzung.Text( "Keine Verbindung zum Spiel, automatisch pausiert." )
                : Uebersetzung.Text( "Das Spiel meldet gerade keinen Auftrag, automatisch pausiert." )
        : Uebersetzung.Text( "Auftrag wird aufgezeichnet." );

    [ObservableProperty]
    [NotifyPropertyChangedFor( nameof( KeineAbbruchfrage ) )]
    private bool _abbruchfrage;

    public bool KeineAbbruchfrage => !Abbruchfrage;

    /// <summary>
    /// Also raises names that are in Standwerte. That clears their cache entries, so the next Stand
    /// update re-announces them as well.
    /// </summary>
    private void MeldeSteuerung()
    {
        // Ohne laufenden Auftrag gibt es nichts abzubrechen.
        if( !_steuerung.Laeuft )
            Abbruchfrage = false;

        OnPropertyChanged( nameof( ZeigeSteuerung ) );
        OnPropertyChanged( nameof( AuftragPausiert ) );
        OnPropertyChanged( nameof( AuftragLaeuftWeiter ) );
        OnPropertyChanged( nameof( Steuerungstext ) );
        OnPropertyChanged( nameof( ZeigeAuftrag ) );
        OnPropertyChanged( nameof( ZeigeKeinAuftrag ) );
        OnPropertyChanged( nameof( Frachtname ) );
        OnPropertyChanged( nameof( Vonstadt ) );
        OnPropertyChanged( nameof( Nachstadt ) );
        OnPropertyChanged( nameof( Frachtgewicht ) );
        OnPropertyChanged( nameof( Frachttonnen ) );
        OnPropertyChanged( nameof( Gesamtstrecke ) );
        OnPropertyChanged( nameof( WartetAufsSpiel ) );
        OnPropertyChanged( nameof( Vonzeile ) );
        OnPropertyChanged( nameof( Nachzeile ) );
        OnPropertyChanged( nameof( Gefahrentext ) );
        OnPropertyChanged( nameof( Restzeile ) );
        OnPropertyChanged( nameof( Geladentext ) );
        OnPropertyChanged( nameof( Ladungszusatz ) );
    }

    [RelayCommand]
    private async Task PausiereAsync()
    {
        // Any open cancel question is closed before the job control is called.
        Abbruchfrage = false;
        await _steuerung.PausiereAsync();
    }

    [RelayCommand]
    private async Task SetzeFortAsync()
    {
        Abbruchfrage = false;
        await _steuerung.SetzeFortAsync();
    }

    [RelayCommand]
    private void FrageAbbruch() => Abbruchfrage = true;

    [RelayCommand]
    private void BehalteAuftrag() => Abbruchfrage = false;

    [RelayCommand]
    private async Task BrichAbAsync()
    {
        Abbruchfrage = false;
        await _steuerung.BrichAbAsync();
    }

    /// <summary>
    ///     Der Zustand als Wort – ohne Wert-Umwandlung im XAML nur eine Zahl.
    /// </summary>
    public string ZustandText => Zustand switch
    {
        // Der Leser gibt den Pausenschalter des Spiels als Menue.
        TelemetrieZustand.Pausiert or TelemetrieZustand.Menue => Uebersetzung.Text( "Pause" ),
        TelemetrieZustand.Verbunden => Uebersetzung.Text( "Verbunden" ),
        _ => Uebersetzung.Text( "Keine Verbindung" ),
    };

    /// <summary>
    /// Shows the game title only while connected in some way.
    /// </summary>
    public string ZusatzText => Zustand == TelemetrieZustand.Verbindungsfrei ? "" : SpielTitel;

    public string Hindernis => Stand.Hindernis;

    public bool ZeigeHindernis => Hindernis.Length > 0;

    public bool ZeigeSpiel => Zustand != TelemetrieZustand.Verbindungsfrei;

    /// <summary>
    /// A null game name falls back to the generic word.
    /// </summary>
    private string SpielTitel => Stand.Spiel ?? Uebersetzung.Text( "Spiel" );

    /// <summary>
    ///     Seit wann die Fahrt nicht mitgeschrieben wird.
    /// </summary>
    private DateTime? _ohneMitschriftSeit;

    /// <summary>
    /// Evaluated against the current time on each read. Example: a start 13 s ago gives true, 11 s
    /// ago gives false.
    /// </summary>
    public bool ZeigeOhneMitschrift
    {
        get
        {
            if( _ohneMitschriftSeit is not { } vor )
                return false;

            return DateTime.UtcNow - vor >= WarnungAb;
        }
    }

    /// <summary>
    /// The state's own start obstacle is preferred when it is non-empty.
    /// </summary>
    public string OhneMitschriftGrund =>
        Stand.Starthindernis( false ) is { Length: > 0 } grund
            ? grund
            : Uebersetzung.Text( "Diese Fahrt wird nicht mitgeschrieben. Starte die App neu, solange du noch unterwegs bist." );

    private void PruefeMitschrift( TelemetrieStand stand )
    {
        // A game job that the app is not guiding while connected means the trip is not being
        // recorded.
        bool hochgezogen = stand.Zustand == TelemetrieZustand.Verbunden
            && stand.IstSpielauftrag
            && Gefuehrt == null;

        if( !hochgezogen )
        {
            // Announced only when a running warning ends, not on every update without one.
            if( _ohneMitschriftSeit is null )
                return;

            _ohneMitschriftSeit = null;
            MeldeMitschrift();
            return;
        }

        // Keeps the first time the condition was seen, so the 12 s are counted from there.
        _ohneMitschriftSeit ??= DateTime.UtcNow;

        // Visibility is compared with the last one announced. The 12 s threshold is checked only
        // when telemetry arrives, so the warning appears with the first update after that time.
        if( _ohneMitschriftGemeldet != ZeigeOhneMitschrift )
            MeldeMitschrift();
    }

    /// <summary>
    ///     Ob die Warnung zuletzt als sichtbar gemeldet wurde.
    /// </summary>
    private bool _ohneMitschriftGemeldet;

    /// <summary>
    /// Stores what was announced, so PruefeMitschrift raises only on a change of visibility.
    /// </summary>
    private void MeldeMitschrift()
    {
        _ohneMitschriftGemeldet = ZeigeOhneMitschrift;
        OnPropertyChanged( nameof( ZeigeOhneMitschrift ) );
        OnPropertyChanged( nameof( OhneMitschriftGrund ) );
    }

    /// <summary>
    /// Applies one telemetry state. The trackers are updated before Stand is set, so the fan-out
    /// triggered by the setter reads the new driven distance and route length.
    /// </summary>
    private void Uebernimm( TelemetrieStand stand )
    {
        if( stand.AuftragLaeuft )
        {
            _strecke.Merke( stand.RestKm );
            // The planned length comes from the guided job if positive, otherwise from the game.
            _fahrstrecke.Merke( stand.TachoKm, stand.RestKm, Gefuehrt?.GeplantKm is > 0 ? Gefuehrt.GeplantKm : stand.GeplantKm );
        }
        else
        {
            // Zwischen zwei Aufträgen wird keine Strecke verfolgt.
            _strecke.Vergiss();
            _fahrstrecke.Vergiss();
        }

        // Setting Stand raises the Stand notification, which fans out to every changed derived
        // value unless all views are hidden.
        Stand = stand;
        AktualisiereZustand( stand );

        // Consumption is fed per 100 km only while a vehicle is present. Otherwise the smoothing
        // starts over.
        if( stand.HatFahrzeug)
            _verbrauch.Merke( stand.VerbrauchProKm * 100f );
        else
            _verbrauch.Vergiss();

        PruefeMitschrift( stand );

        RechneAnkunft( stand );
        PruefeAufnahme( stand );

        // Without a signed-in user, nothing is forwarded to the driver sources.
        if( _sitzung.Nutzer is not { } nutzer )
            return;

        foreach( IFahrerquelle quelle in _quellen )
        {
            // Each source gets the state without being awaited, so a slow source does not hold up
            // the others.
            _ = quelle.MeldeAsync( stand, nutzer );
        }
    }

    /// <summary>
    ///     Wie oft die Ankunft höchstens neu gerechnet wird.
    /// </summary>
    public static readonly TimeSpan Rechentakt = TimeSpan.FromSeconds( 5 );

    /// <summary>
    /// MinValue makes the first update after a reset compute immediately.
    /// </summary>
    private DateTime _naechsteRechnung = DateTime.MinValue;

    /// <summary>
    /// Estimates the arrival from the remaining km and an average speed. The arrival is cleared
    /// when not connected or when no job runs, and is recomputed at most every five seconds.
    /// </summary>
    private void RechneAnkunft( TelemetrieStand stand )
    {
        DateTime jetzt = DateTime.Now;

        // Leaving the driving state also forgets the speed average, so a new job starts with fresh
        // data.
        if( stand.Zustand != TelemetrieZustand.Verbunden || !stand.AuftragLaeuft )
        {
            _schnitt.Vergiss();
            // Cleared only when set, so an arrival that is already empty causes no notifications.
            if( Ankunft is not null )
            {
                Ankunft = null;
                Restdauer = "";
            }

            return;
        }

        // At 5 km/h or more, the position feeds the average. Below that, the tracker records
        // standing time.
        if( stand.Tempo >= 5 )
            _schnitt.Merke( jetzt, stand.RestKm );
        else
            _schnitt.Steht( jetzt );

        // Samples are always taken, but the estimate is recomputed only once per Rechentakt.
        if( jetzt < _naechsteRechnung )
            return;

        _naechsteRechnung = jetzt.Add( Rechentakt );

        var schnitt = _schnitt.Schnitt( jetzt );
        // A missing average is passed as 0, and the current speed is handed to Ankunftszeit as
        // well. A null result means no arrival.
        double? restMinuten = Ankunftszeit.RestMinuten( stand.RestKm, schnitt ?? 0, stand.Tempo );
        DateTime? ankunft = restMinuten is { } minuten ? jetzt.AddMinutes( minuten ) : null;

        // Small changes are skipped, so the shown time does not flicker with every recomputation.
        if( !Ankunftszeit.LohntSichZuAendern( Ankunft, ankunft ) )
            return;

        Ankunft = ankunft;
        Restdauer = Ankunftszeit.Dauer( restMinuten );
    }
}
