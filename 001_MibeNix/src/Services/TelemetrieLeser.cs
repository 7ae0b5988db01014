using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

/// <summary>
/// Polls the game's shared memory every Takt tick and passes on the state and new events to the
/// TelemetrieDienst. Dispose stops the timer before it releases the view.
/// </summary>
public sealed class TelemetrieLeser : IDisposable
{
    /// <summary>
    /// Polling interval: four reads per second.
    /// </summary>
    private static readonly TimeSpan Takt = TimeSpan.FromMilliseconds(250);
    /// <summary>
    /// Shortest gap between two failed connection attempts, so a missing shared memory block is not
    /// reopened on every tick.
    /// </summary>
    private static readonly TimeSpan Wartezeit = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Prüft, ob ein anderes Telemetrie-Plugin im laufenden Spiel sitzt.
    /// </summary>
    public static Func<bool> FremdePluginsImLaufendenSpiel { get; set; } = static () => false;

    private readonly TelemetrieDienst _dienst;
    private readonly ITakt _uhr;
    private MemoryMappedFile? _datei;
    private MemoryMappedViewAccessor? _sicht;
    /// <summary>
    /// Last event sequence number already passed on. Null means the next read only records the
    /// counter and reports nothing.
    /// </summary>
    private uint? _gesehen;
    private readonly Rohbild _roh = new();
    /// <summary>
    /// Last non-empty job market name. It persists across frames in which the game reports an empty
    /// market.
    /// </summary>
    private string _letzterMarkt = "";

    public static string ErweiterungNichtGeladen => Uebersetzung.Text(
        "Das Spiel läuft, lädt die Erweiterung aber nicht. Beende das Spiel, lass die Verbindung im Profil prüfen und starte es neu. Bleibt es dabei, startet dein Spiel aus einem anderen Ordner als dem geprüften.");
    public static string KeinZugriff => Uebersetzung.Text(
        "Das Spiel läuft mit höheren Rechten als die App. Starte beide ohne Administrator, dann darf die App wieder mitlesen.");
    public static string FremdeErweiterung => Uebersetzung.Text(
        "Eine andere Telemetrie-Erweiterung belegt denselben Speicher. Solange sie im Spiel liegt, kommt keine Verbindung zustande.");
    private DateTime _naechsterVersuch = DateTime.MinValue;
    /// <summary>
    /// Warum die Verbindung gerade nicht steht. Leer heißt: das Spiel läuft nicht oder die
    /// Verbindung steht.
    /// </summary>
    public string Hindernis { get; private set; } = "";

    public TelemetrieLeser(TelemetrieDienst dienst, ITakt uhr)
    {
        _dienst = dienst;
        _uhr = uhr;
    }

    public void Starte() => _uhr.Starte(Takt, Lies);

    /// <summary>
    /// One timer tick. Only one connection state is set per tick: disconnected, disconnected with a
    /// reason, or the built state.
    /// </summary>
    private void Lies()
    {
        // A stopped game is not an obstacle, so the reason is cleared along with the connection.
        if (!Spielwache.SpielLaeuft)
        {
            Hindernis = "";
            Trenne();
            _dienst.Setze(Getrennt);
            return;
        }

        // Verbinde sets Hindernis before it returns false, so the reason here is current.
        if (!Verbinde())
        {
            _dienst.Setze(GetrenntWeil(Hindernis));
            return;
        }

        try
        {
            // Everything below reads the same filled frame, so state and events come from one
            // snapshot.
            _roh.Fuelle(_sicht!);
            TelemetrieSpur.Schreibe(_roh);
            Feldsuche.Beobachte(_roh);
            var stand = Baue(_roh);
            // Ein leerer Markt ändert nichts: es gilt der letzte gemeldete Auftragsmarkt.
            if (stand.Auftragsmarkt.Length > 0) _letzterMarkt = stand.Auftragsmarkt;
            // AutoLoad is only passed on while the last known market is the cargo market.
            // Elsewhere it is forced to false.
            var frachtmarkt = _letzterMarkt == "cargo_market";
            _dienst.Setze(frachtmarkt ? stand : stand with { AutoLoad = false });
            LiesEreignisse(_roh, frachtmarkt);
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException)
        {
            // Das Spiel hat beim Wechsel von Wagen oder Spielstand den Speicher neu angelegt: bis zum
            // nächsten Versuch warten.
            Trenne();
            _dienst.Setze(Getrennt);
        }
    }

    private static MibeNix.Contracts.Telemetrie.TelemetrieStand Getrennt => new(default, null, 0);
    /// <summary>
    /// Getrennt mit genanntem Hindernis: das Spiel läuft, die Verbindung steht aber nicht.
    /// </summary>
    private static MibeNix.Contracts.Telemetrie.TelemetrieStand GetrenntWeil(string hindernis)
        => new(default, null, 0) { Hindernis = hindernis };

    private static IReadOnlyList<Busstrecke> _busstrecken = new List<Busstrecke>();

    private static MibeNix.Contracts.Telemetrie.TelemetrieStand Baue(Rohbild roh)
    {
        // Without this header value and this flag, the frame counts as disconnected and no other
        // field is read.
        if (roh.Ohne(0) != 2u || !roh.Ja(4))
            return Getrennt;
        var freierWagen = roh.Ja(5);
        var platz = ErsterAnhaenger(roh);
        return new(freierWagen ? TelemetrieZustand.KeinWagen : TelemetrieZustand.Fahrt,
            SpielName(roh.Klein(6)),
            // Ohne Wagen zählt kein Tempo.
            freierWagen ? 0 : Kmh(roh.Komma(32)))
        {
            // The speed limit is read even without a truck, unlike speed and cruise control.
            TempoLimit = Kmh(roh.Komma(84)),
            Tempomat = freierWagen ? 0 : Kmh(roh.Komma(36)),
            Gang = roh.Ganz(20),
            SpielMinuten = (int)roh.Ohne(8),
            TachoKm = Zahl(roh.Komma(72)),
            TankLiter = Zahl(roh.Komma(40)),
            TankGroesse = Zahl(roh.Komma(24)),
            ReichweiteKm = Zahl(roh.Komma(48)),
            VerbrauchProKm = Zahl(roh.Komma(44)),
            VerschleissMotor = Anteil(roh.Komma(52)),
            VerschleissFahrgestell = Anteil(roh.Komma(64)),
            VerschleissReifen = Anteil(roh.Komma(68)),
            VerschleissGetriebe = Anteil(roh.Komma(56)),
            VerschleissKabine = Anteil(roh.Komma(60)),
            LkwMarke = roh.Text(256),
            LkwName = roh.Text(320),
            Kennzeichen = roh.Text(384),
            KennzeichenLand = roh.Text(448),
            Auftragsmarkt = roh.Text(896),
            LkwKennung = roh.Text(960),
            AnhaengerDran = platz >= 0,
            AnhaengerPlatz = platz,
            AnhaengerMuster = SdkFeld.Anhaengermuster(n => roh.Ja(SdkFeld.AnhaengerFeld(n, 0))),
            VerschleissAnhaenger = platz < 0 ? 0 : AnhaengerVerschleiss(roh, platz),
            VerschleissAnhaengerAufbau = platz < 0 ? 0 : Anteil(roh.Komma(SdkFeld.AnhaengerFeld(platz, 4))),
            VerschleissAnhaengerReifen = platz < 0 ? 0 : Anteil(roh.Komma(SdkFeld.AnhaengerFeld(platz, 12))),
            AnhaengerVerschleissBekannt = platz >= 0 && VerschleissLesbar(roh, platz),
            Fracht = roh.Text(576),
            FrachtKennung = roh.Text(512),
            FrachtKg = Zahl(roh.Komma(28)),
            FrachtSchaden = Anteil(roh.Komma(88)),
            FrachtSchadenGeliefert = Anteil(roh.Komma(92)),
            FrachtGeladen = roh.Ja(96),
            VonStadt = roh.Text(640),
            NachStadt = roh.Text(768),
            VonFirma = roh.Text(704),
            NachFirma = roh.Text(832),
            VonStadtKennung = roh.Text(1024),
            NachStadtKennung = roh.Text(1088),
            Lieferfrist = roh.Ohne(168),
            GeplantKm = roh.Ohne(16),
            RestKm = Zahl(roh.Komma(76)) / 1000f,
            RestSekunden = Zahl(roh.Komma(80)),
            Erloes = (long)roh.Lang(160),
            Abgeliefert = roh.Ja(97),
            Abgebrochen = roh.Ja(98),
            WeltX = roh.Doppelt(128),
            WeltZ = roh.Doppelt(144),
            Faehre = roh.Ja(99),
            Zug = roh.Ja(100),
            WeltY = roh.Doppelt(136),
            Richtung = roh.Komma(152),
            Warnlampen = roh.Ohne(104),
            Lichter = roh.Ohne(108),
            MotorAn = roh.Ja(101),
            ElektrikAn = roh.Ja(102),
            ZuendungGetrennt = roh.Ja(124),
            Handbremse = roh.Ja(103),
            AdblueLiter = Zahl(roh.Komma(156)),
            AutoPark = roh.Ja(172),
            AutoLoad = roh.Ja(173),
            Buslinie = roh.Ja(174),
            BusStrecken = roh.Klein(175),
            BusStrecke = roh.Klein(176),
            BusFahrgaeste = (int)Math.Min(roh.Ohne(180), 100000u),
            BusZufriedenheit = Anteil(roh.Komma(184)),
            // Nur wo eine Linie läuft: sonst kommen beim Frachten oder ohne Bus die Namen des letzten
            // Einsatzes immer wieder hoch.
            Busstrecken = roh.Ja(174) ? Busstrecken(roh) : new List<Busstrecke>(),
        };
    }

    /// <summary>Alle Bussegmente der laufenden Linie als einfache Liste, für die Streckenwahl.</summary>
    private static IReadOnlyList<Busstrecke> Busstrecken(Rohbild roh)
    {
        // The count comes from the frame and is capped at 12 entries, even if the frame states
        // more.
        var anzahl = Math.Min((int)roh.Klein(175), 12);
        var liste = new List<Busstrecke>(anzahl);
        for (var i = 0; i < anzahl; i++)
        {
            liste.Add(new(
                roh.Text(SdkFeld.BusFeld(i, 32), 40),
                roh.Text(SdkFeld.BusFeld(i, 72), 40),
                roh.Text(SdkFeld.BusFeld(i, 112), 40),
                roh.Text(SdkFeld.BusFeld(i, 152), 40),
                roh.Ohne(SdkFeld.BusFeld(i, 0)),
                roh.Ohne(SdkFeld.BusFeld(i, 4)),
                roh.Ohne(SdkFeld.BusFeld(i, 8)),
                roh.Ohne(SdkFeld.BusFeld(i, 12)),
                (int)Math.Min(roh.Ohne(SdkFeld.BusFeld(i, 16)), 10000u),
                (int)Math.Min(roh.Ohne(SdkFeld.BusFeld(i, 20)), 10000u)));
        }
        // An equal list keeps the previous instance, so readers that compare by reference see no
        // change.
        return _busstrecken = liste.SequenceEqual(_busstrecken) ? _busstrecken : liste;
    }

    /// <summary>
    /// Die Ereignisse seit dem letzten Schlag in die Leitung schicken: jede Folgenummer höchstens
    /// einmal. Die erste Lesung merkt sich nur den Stand; springt er zurück, etwa nach einem
    /// Neustart des Spiels, gilt wieder der Beginn.
    /// </summary>
    private void LiesEreignisse(Rohbild roh, bool frachtmarkt)
    {
        // The event counter is taken from the same frame as the event slots.
        var jetzt = roh.Ohne(8192);
        // On the first read, or when the counter runs backwards, only the new position is stored.
        if (_gesehen is not { } letzte || jetzt < letzte)
        {
            _gesehen = jetzt;
            return;
        }
        // At most the newest 64 events are sent. Example: last 10, now 100 gives events 37 to 100.
        if (jetzt - letzte > 64u)
            letzte = jetzt - 64u;
        for (var folge = letzte + 1; folge <= jetzt; folge++)
        {
            // A slot whose stored number differs from the expected one holds another event and is
            // skipped.
            if (roh.Ohne(SdkFeld.EreignisFeld(folge, 0)) != folge) continue;
            _dienst.Melde(Ereignis(roh, folge, frachtmarkt));
        }
        _gesehen = jetzt;
    }

    private static Spielereignis Ereignis(Rohbild roh, uint folge, bool frachtmarkt)
    {
        // Unknown kind values become Unbekannt instead of failing.
        var art = roh.Ohne(SdkFeld.EreignisFeld(folge, 4));
        var wert = roh.Ohne(SdkFeld.EreignisFeld(folge, 20));
        // Das Frachtmarkt-Merkmal gilt nur im Frachtmarkt.
        if (!frachtmarkt) wert &= ~2u;
        return new(
            folge,
            Enum.IsDefined(typeof(Spielereignisart), (int)art) ? (Spielereignisart)art : Spielereignisart.Unbekannt,
            roh.Komma(SdkFeld.EreignisFeld(folge, 8)),
            roh.Komma(SdkFeld.EreignisFeld(folge, 12)),
            roh.Ohne(SdkFeld.EreignisFeld(folge, 16)),
            wert,
            roh.Doppelt(SdkFeld.EreignisFeld(folge, 24)),
            roh.Doppelt(SdkFeld.EreignisFeld(folge, 32)),
            roh.Ohne(SdkFeld.EreignisFeld(folge, 40)),
            roh.Text(SdkFeld.EreignisFeld(folge, 48), 32),
            roh.Text(SdkFeld.EreignisFeld(folge, 80), 32));
    }

    /// <summary>Verschleiß des Anhängers auf dem genannten Platz, als Anteil von 0 bis 1.</summary>
    private static float AnhaengerVerschleiss(Rohbild roh, int nummer)
        => Anteil(roh.Komma(SdkFeld.AnhaengerFeld(nummer, 8)));

    /// <summary>
    /// Verschleiß gilt als lesbar, wenn der Wert endlich ist und zwischen 0 und 1 liegt.
    /// </summary>
    private static bool VerschleissLesbar(Rohbild roh, int nummer)
    {
        // Reads the same field as AnhaengerVerschleiss, but judges the raw value before any
        // clamping.
        var wert = roh.Komma(SdkFeld.AnhaengerFeld(nummer, 8));
        return float.IsFinite(wert) && wert >= 0 && wert <= 1;
    }

    /// <summary>Erster angekoppelter Anhängerplatz über alle Fächer, -1 wenn keiner hängt.</summary>
    private static int ErsterAnhaenger(Rohbild roh)
        => SdkFeld.Anhaengerplatz(n => roh.Ja(SdkFeld.AnhaengerFeld(n, 0)));

    /// <summary>
    /// Absolute value, so reversing also gives a positive speed. Example: 10 m/s becomes 36 km/h.
    /// NaN or infinity gives 0.
    /// </summary>
    private static int Kmh(float meterProSekunde)
    {
        if (!float.IsFinite(meterProSekunde)) return 0;
        return (int)Math.Round(Math.Abs(meterProSekunde) * 3.6f);
    }

    /// <summary>
    /// Negative, NaN and infinite values become 0.
    /// </summary>
    private static float Zahl(float wert) => float.IsFinite(wert) && wert > 0 ? wert : 0;

    /// <summary>
    /// Clamped to 0..1. Non-finite values become 0.
    /// </summary>
    private static float Anteil(float wert) => float.IsFinite(wert) ? Math.Clamp(wert, 0f, 1f) : 0f;

    /// <summary>
    /// Öffnet den geteilten Speicher. Kommt die Verbindung nicht zustande, setzt
    /// <see cref="Hindernis"/> den Grund: fehlt die Erweiterung, fehlen die Rechte, oder belegt eine
    /// fremde Erweiterung denselben Speicher.
    /// </summary>
    private bool Verbinde()
    {
        // An open view counts as connected. Read errors are only caught during the read itself.
        if (_sicht is not null) return true;
        // Retries at most once per Wartezeit, so an unchanged failure reason is not re-evaluated
        // every 250 ms.
        if (DateTime.UtcNow < _naechsterVersuch) return false;
        _naechsterVersuch = DateTime.UtcNow + Wartezeit;
        try
        {
            _datei = Geteilterspeicher.OeffneLesend("Local\\MibeNixTelemetrie", "telemetrie");
        }
        catch (FileNotFoundException)
        {
            // A missing block is reported as a foreign extension if one is detected, otherwise as
            // the extension not loaded.
            Hindernis = FremdePluginsImLaufendenSpiel() ? FremdeErweiterung : ErweiterungNichtGeladen;
            Trenne();
            return false;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Hindernis = KeinZugriff;
            Trenne();
            return false;
        }
        try
        {
            // Nur den eigenen Bereich einblenden, nicht die ganze Datei.
            _sicht = _datei.CreateViewAccessor(0, SdkFeld.SpeicherGroesse, MemoryMappedFileAccess.Read);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Ist der Speicher kürzer als erwartet, gehört er einer anderen Erweiterung.
            Hindernis = ZuWenigSpeicher(_datei) ? FremdeErweiterung : KeinZugriff;
            Trenne();
            return false;
        }
        // A successful connection clears the reason and the throttle, so the first retry after a
        // later disconnect happens at once.
        Hindernis = "";
        _naechsterVersuch = DateTime.MinValue;
        return true;
    }

    /// <summary>
    /// Ist der Speicher kürzer als der eigene Bereich, gehört er einer anderen Erweiterung mit
    /// gleichem Namen.
    /// </summary>
    private static bool ZuWenigSpeicher(MemoryMappedFile datei)
    {
        try
        {
            // Size 0 maps the whole file, so Capacity shows its real length.
            using var sicht = datei.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            return sicht.Capacity < SdkFeld.SpeicherGroesse;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Ohne messbare Länge kein Urteil.
            return false;
        }
    }

    private void Trenne()
    {
        // The sequence numbers of a new block are unrelated to the old ones, so counting starts
        // again.
        _gesehen = null; // Umlauf im Speicher, Zählung im Rohbild: wieder von vorn zählen
        _sicht?.Dispose();
        _datei?.Dispose();
        _sicht = null;
        _datei = null;
    }

    /// <summary>
    /// Game id from the frame. Unknown values give null.
    /// </summary>
    private static string? SpielName(byte kennung) => kennung switch
    {
        1 => "Euro Truck Simulator 2",
        2 => "American Truck Simulator",
        _ => null,
    };

    public void Dispose()
    {
        // The timer stops first, so no tick reads a view that has already been disposed.
        _uhr.Stoppe();
        Trenne();
    }
}
