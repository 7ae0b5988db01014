using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using MibeNix.Ansage;
using MibeNix.Fahrt;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

/// <summary>
/// Das Navi im Spiel. Die App liest die Route des Spiels und zeichnet
/// sie mit den Straßen, auf denen sie fährt — oder lässt die Route selbst
/// rechnen, wenn sie nicht zu lesen ist.
/// </summary>
public sealed class Navianschluss : INavi, IDisposable
{
    const string Ats = "American Truck Simulator";

    readonly TelemetrieDienst _telemetrie;
    readonly Einstellungen _einstellungen;
    readonly Ansager _ansager;
    Ansageplan? _plan;

    /// <summary>
    /// Die Straßen um den Lkw. Sie werden nur neu gebaut, wenn der Lkw
    /// eine eigene Strecke weit gefahren ist.
    /// </summary>
    const float Strassenumkreis = 1200f;
    const float StrassenNeuAb = 350f;
    bool _strassenLaufen;
    /// <summary>Das Laden des Straßennetzes; neu, wenn sich die Dlcs ändern.</summary>
    Task<Strassennetz?>? _laden;
    /// <summary>
    /// Die Dlcs des laufenden Spiels; leer, solange kein Spielordner
    /// gefunden ist.
    /// </summary>
    IReadOnlySet<string>? _dlcs;
    string _dlcSpiel = "";
    string _geladeneDlcs = "";
    int _takt;
    int _lesen;
    bool _liest;

    readonly Spielroute _route = new();
    readonly Naviansage _ansage = new();
    IReadOnlyList<Kartenlinie> _strassen = [];
    (double X, double Z) _strassenMitte = (double.NaN, double.NaN);
    /// <summary>
    /// Die Knoten der zuletzt gerechneten Route. Baut das Spiel sie um, weil
    /// der Lkw abgebogen ist, bleibt ihr Ende — das Ziel — dasselbe. Dann
    /// rechnet die App keine neue Linie.
    /// </summary>
    List<int> _knoten = [];
    /// <summary>Die Linie der Route.</summary>
    IReadOnlyList<double> _linie = [];
    string _eigenesZiel = "";

    public Navistand Stand { get; private set; } = Navistand.Leer;

    /// <inheritdoc />
    public event Action<Navistand>? Geaendert;

    /// <inheritdoc />
    public bool An { get; set; }

    public Navianschluss(TelemetrieDienst telemetrie, Einstellungen einstellungen,
        Ansager ansager)
    {
        _telemetrie = telemetrie;
        _einstellungen = einstellungen;
        _ansager = ansager;
        telemetrie.Geaendert += AufStand;
    }

    void AufStand(TelemetrieStand stand)
    {
        if (!An) return;

        if (stand.Zustand == TelemetrieZustand.Getrennt)
        {
            _plan = null;
            _dlcs = null;
            _strassen = [];
            _strassenMitte = (double.NaN, double.NaN);
            // The empty state is only sent when something was shown, so each disconnected state
            // does not raise Geaendert again.
            if (Stand.HatRoute || Stand.Strassen.Count > 0 || Stand.Hinweis.Length > 0)
                Setze(Navistand.Leer);
            return;
        }

        if (stand.Zustand == TelemetrieZustand.Verbunden) Sprich(stand);
        PlaneStrassen(stand);

        if (stand.Spiel == Ats)
        {
            if (Stand.Hinweis != NurEts2)
                Setze(Navistand.Leer with { Hinweis = NurEts2 });
            return;
        }

        // Die Route liest das Navi nur bei jedem vierten Stand.
        if (_liest || ++_takt % TakteJeLesen != 0) return;
        _ = LiesAsync(stand);
    }

    /// <summary>Jeder wievielte Stand die Route liest.</summary>
    const int TakteJeLesen = 4;
    /// <summary>Bei gleichem Ziel rechnet die App die eigene Route nur bei jedem zehnten Lesen neu.</summary>
    const int LesenJeEigeneSuche = 10;

    public const string NetzFehlt = "Das Straßennetz für das Navi ließ sich nicht laden.";
    public const string EigeneRoute = "Diese Route rechnet die App selbst. Sie kann vom Spiel abweichen.";
    public const string NurEts2 = "Das Navi gibt es bisher nur für Euro Truck Simulator 2.";

    async Task LiesAsync(TelemetrieStand stand)
    {
        _liest = true;
        try
        {
            var netz = await NetzAsync(stand.Spiel);
            if (netz is null)
            {
                Setze(Navistand.Leer with { Hinweis = NetzFehlt });
                return;
            }

            // Lesen und Umrechnen laufen neben dem Takt der Telemetrie.
            var (route, ausDemSpiel) = await Task.Run(() =>
            {
                long lesenAb = Navimessung.Start();
                var gelesen = _route.Lies();
                Navimessung.Melde("Route lesen", lesenAb, $"{gelesen.Eintraege.Count} Eintraege");
                long umrechnenAb = Navimessung.Start();
                Navistand? nav = gelesen.Eintraege.Count > 0 ? AusDemSpiel(netz, gelesen) : null;
                Navimessung.Melde("Route umrechnen", umrechnenAb, $"{gelesen.Eintraege.Count} Eintraege");
                return (gelesen, nav);
            });
            if (ausDemSpiel is not null)
            {
                Setze(ausDemSpiel);
                return;
            }

            var hinweis = route.Hinweis.Length == 0 ? Navistand.Leer
                : await EigeneAsync(netz, stand,
                    route.Hinweis == "Das Navi im Spiel ist für die App gerade nicht lesbar. Die Route rechnet die App deshalb selbst."
                        ? route.Hinweis : EigeneRoute);
            if (route.Hinweis.Length == 0) _plan = null;
            Setze(hinweis);
        }
        finally
        {
            _liest = false;
        }
    }

    async Task<Strassennetz?> NetzAsync(string spiel)
    {
        IReadOnlySet<string> dlcs = _dlcs is not null && spiel == _dlcSpiel
            ? _dlcs
            : await SucheDlcsAsync(spiel);

        var geladen = string.Join(",", dlcs.Order(StringComparer.OrdinalIgnoreCase));
        // The key is the sorted, case-insensitive joined Dlc list, so the same Dlcs in another
        // order do not reload the network. A reload also clears the remembered nodes, because node
        // indices belong to the old network.
        if (_laden is null || geladen != _geladeneDlcs)
        {
            _geladeneDlcs = geladen;
            _knoten = [];
            _laden = Task.Run(() => Lade(dlcs));
        }
        // Every caller awaits the same task, so parallel reads share one load instead of starting
        // several.
        return await _laden;
    }

    async Task<IReadOnlySet<string>> SucheDlcsAsync(string spiel)
    {
        var pfad = await Task.Run(() =>
        {
            var spielordner = TelemetriePlugin.LaufenderSpielordner();
            return (Innen: spielordner is not null, Dlcs: Strassennetz.DlcsIm(spielordner));
        });
        // Only a found game folder caches the set; without one the Dlcs are returned for this read
        // but searched again next time.
        _dlcs = pfad.Innen ? pfad.Dlcs : null;
        _dlcSpiel = spiel;
        return pfad.Dlcs;
    }

    static Strassennetz? Lade(IReadOnlySet<string> dlcs)
    {
        try { return Strassennetz.AusDerApp(dlcs); }
        catch (Exception e) when (e is InvalidDataException or IOException) { return null; }
    }

    /// <summary>
    /// Die Route des Spiels auf dem Straßennetz der App: Punkte, Klassen,
    /// Kreisausfahrten, Hinweise und der Plan für die Ansagen.
    /// </summary>
    Navistand AusDemSpiel(Strassennetz netz, Spielroutenstand route)
    {
        var knoten = new List<int>();
        var punkte = new List<Routenpunkt>();
        bool vorKreuzung = false;

        foreach (var eintrag in route.Eintraege)
        {
            if (eintrag.Kreuzung)
            {
                if (punkte.Count > 0)
                    punkte[^1] = punkte[^1] with { VorKreuzung = true };
                else
                    // Die Route beginnt in einer Kreuzung.
                    vorKreuzung = true;
                continue;
            }
            // Entries the network does not know, and repeats of the previous node, are dropped, so
            // knoten and punkte always stay the same length and index each other.
            int wo = netz.Knoten(eintrag.Kennung);
            if (wo < 0) continue;
            if (knoten.Count > 0 && knoten[^1] == wo) continue;

            var lage = netz.Lage(wo);
            knoten.Add(wo);
            punkte.Add(new Routenpunkt(lage.X, lage.Z, eintrag.Restmeter,
                eintrag.Restsekunden,
                false, Strassenklasse.Klein));
        }

        // Die Klasse gehört zur Strecke, die zu diesem Punkt heranführt.
        for (int i = 1; i < punkte.Count; i++)
            punkte[i] = punkte[i] with { Klasse = netz.Klasse(knoten[i - 1], knoten[i]) };

        // Vor einer Kreuzung bekommt der Punkt die Nummer der Kreisausfahrt,
        // wenn das Netz eine kennt.
        for (int i = 0; i + 1 < punkte.Count; i++)
            if (punkte[i].VorKreuzung)
            {
                int kreisIn = netz.Kreisausfahrt(knoten[i], knoten[i + 1]);
                if (kreisIn > 0) punkte[i] = punkte[i] with { Kreisausfahrt = kreisIn };
            }

        // Ist die neue Route nur der Rest der alten, bleibt die Linie.
        if (!IstRestVon(knoten, _knoten))
            _linie = Flach(netz.Linie(knoten));
        _knoten = knoten;
        // Clearing the own target makes a later fall back to the own route search again at once.
        _eigenesZiel = "";

        // The first entry is read even if it is a crossing or unknown to the network; only its
        // remaining metres and seconds are used.
        var naechster = route.Eintraege[0];
        var hinweise = Abbiegeregeln.Aus(punkte);
        // The route counts as starting from a crossing if it opens with a crossing entry, or if
        // its first point is not before one but sits on a network part.
        var ausKreuzung = vorKreuzung || (punkte.Count > 0 && !punkte[0].VorKreuzung
            && netz.AmBauteil(knoten[0]));
        _plan = Plan(punkte, hinweise, ausKreuzung);
        return new Navistand(_linie, hinweise, naechster.Restmeter,
            naechster.Restsekunden,
            true, "");
    }

    /// <summary>
    /// Die eigene Route: vom Lkw zur Zielstadt des Auftrags. Rest und Zeit
    /// kommen aus der Telemetrie.
    /// </summary>
    async Task<Navistand> EigeneAsync(Strassennetz netz, TelemetrieStand stand, string hinweis)
    {
        var ziel = netz.Ort(Ortsart.Stadt, stand.NachStadtKennung, null);
        if (ziel is null)
        {
            _eigenesZiel = "";
            _plan = null;
            return Navistand.Leer with { Hinweis = hinweis };
        }

        // With the same target the own route is searched again only on every tenth read, as the
        // counter runs across targets.
        if (ziel.Name != _eigenesZiel || ++_lesen % LesenJeEigeneSuche == 0)
        {
            float x = (float)stand.WeltX, z = (float)stand.WeltZ;
            var linie = await Task.Run(() =>
            {
                var weg = netz.Suche(x, z, ziel.X, ziel.Z);
                // If the search finds no way, the line is empty but the remaining distance and
                // time from telemetry are still shown.
                return weg is null ? (IReadOnlyList<double>)[] : Flach(weg.Punkte);
            });
            _eigenesZiel = ziel.Name;
            // The game's nodes are cleared so a later game route cannot count as the rest of an
            // own route.
            _knoten = [];
            _linie = linie;
        }

        // Telemetry gives kilometres; hints and the state use metres, e.g. 12.5 km gives 12500.
        var rest = stand.RestKm * 1000f;
        // The own route has no announcement plan; announcements only come for routes read from the
        // game.
        _plan = null;
        return new Navistand(_linie, [new Manoever(Manoeverart.GeradeAus, rest)],
            rest, stand.RestSekunden, false,
            hinweis);
    }

    /// <summary>
    /// Läuft die neue Route auf die alte aus? Dann hat die Fahrt nur ihren
    /// vorderen Teil erledigt.
    /// </summary>
    public static bool IstRestVon(IReadOnlyList<int> neu, IReadOnlyList<int> alt) =>
        neu.Count > 0 && neu.Count <= alt.Count && neu[^1] == alt[^1]
        && neu[0] == alt[alt.Count - neu.Count];

    static IReadOnlyList<double> Flach(IReadOnlyList<Wegpunkt> punkte)
    {
        var ergebnis = new double[punkte.Count * 2];
        for (int i = 0; i < punkte.Count; i++)
        {
            ergebnis[i * 2] = punkte[i].X;
            ergebnis[i * 2 + 1] = punkte[i].Z;
        }
        return ergebnis;
    }

    void PlaneStrassen(TelemetrieStand stand)
    {
        // Noch kein Netz — dann kommen die Straßen mit dem Netz.
        if (_strassenLaufen || _laden is not { IsCompletedSuccessfully: true,
            Result: { } netz })
            return;

        // The centre starts as NaN, so the first distance is NaN, the comparison is false and the
        // first build always runs.
        if (Math.Sqrt(Math.Pow(stand.WeltX - _strassenMitte.X, 2)
            + Math.Pow(stand.WeltZ - _strassenMitte.Z, 2)) < StrassenNeuAb)
            return;

        _ = BaueStrassenAsync(netz, stand.WeltX, stand.WeltZ);
    }

    async Task BaueStrassenAsync(Strassennetz netz, double x, double z)
    {
        _strassenLaufen = true;
        try
        {
            long zeit = Navimessung.Start();
            _strassen = await Task.Run(() =>
                netz.Fahrbahnen((float)x, (float)z, Strassenumkreis));
            Navimessung.Melde("Strassen bauen", zeit, $"{_strassen.Count} Linien");
            // The centre is only moved after a build finishes, so a failed build is tried again on
            // the next state.
            _strassenMitte = (x, z);
            // The current state is sent again so the new roads appear without waiting for a route
            // read.
            Setze(Stand);
        }
        finally { _strassenLaufen = false; }
    }

    void Sprich(TelemetrieStand stand)
    {
        if (!_einstellungen.NaviAnsagenAn || _plan?.Ziele is not { Count: > 0 })
            return;

        var (naechst, weltmeter) = _plan.Ziele[0];
        double aufTakt = Vorlauf(_plan, stand.WeltX, stand.WeltZ);
        // Without a second target its distance is positive infinity, so the follow-up hint never
        // comes due.
        var (umwege, umweg) = _plan.Ziele.Count > 1
            ? _plan.Ziele[1] : (null, double.PositiveInfinity);
        // Only crossings before the next target count; with none the end is negative infinity,
        // which stays infinite after the lead is added.
        double ende = _plan.Kreuzungen.Where(kreuzung => kreuzung < weltmeter)
            .DefaultIfEmpty(double.NegativeInfinity).Max();
        foreach (var satz in _ansage.Naechste(naechst, aufTakt + weltmeter,
            stand.Tempo, umwege, aufTakt + umweg, aufTakt + ende))
            _ansager.Sag(satz);
    }

    /// <summary>
    /// Der Abstand vom Lkw zum Anfang der Route — negativ, wenn der Lkw
    /// schon daran vorbei ist.
    /// </summary>
    static double Vorlauf(Ansageplan plan, double x, double z)
    {
        double dx = plan.AnfangX - x, dz = plan.AnfangZ - z;
        double hinter = Math.Sqrt(dx * dx + dz * dz);
        // The sign comes from the dot product with the route's start direction: a start lying
        // behind the truck gives a negative lead. With a zero direction (fewer than two points)
        // the lead is always positive.
        return dx * plan.RichtungX + dz * plan.RichtungZ < 0 ? -hinter : hinter;
    }

    /// <summary>
    /// Der Plan für die Ansagen: für jeden Hinweis die Strecke vom Anfang
    /// der Route, gefunden über die Restentfernung der Routenpunkte.
    /// </summary>
    static Ansageplan Plan(IReadOnlyList<Routenpunkt> punkte,
        IReadOnlyList<Manoever> hinweise, bool ausKreuzung)
    {
        var strecke = new Dictionary<float, double>();
        var kreuzungen = new List<double>();
        if (ausKreuzung) kreuzungen.Add(0);
        double bisher = 0;
        for (int i = 0; i < punkte.Count; i++)
        {
            if (i > 0)
                bisher += Math.Sqrt(Math.Pow(punkte[i].X - punkte[i - 1].X, 2)
                    + Math.Pow(punkte[i].Z - punkte[i - 1].Z, 2));
            // TryAdd keeps the first point for a remaining-metres value; hints are matched to
            // points only by that exact value, and hints without a match get no announcement.
            strecke.TryAdd(punkte[i].Restmeter, bisher);
            // The distance is stored at the point after the one marked before a crossing, so a
            // crossing counts from where it is entered.
            if (i > 0 && punkte[i - 1].VorKreuzung) kreuzungen.Add(bisher);
        }
        var (dx, dz) = Richtung(punkte);
        float ax = punkte.Count > 0 ? punkte[0].X : 0, az = punkte.Count > 0 ? punkte[0].Z : 0;
        float tx = dx, tz = dz;
        var ziele = hinweise
            .Where(hinweis => strecke.ContainsKey(hinweis.Restmeter))
            .Select(hinweis => (hinweis, strecke[hinweis.Restmeter])).ToList();

        return new Ansageplan(ax, az, tx, tz, ziele, kreuzungen);
    }

    static (float X, float Z) Richtung(IReadOnlyList<Routenpunkt> punkte)
    {
        if (punkte.Count < 2) return (0, 0);
        float dx = punkte[1].X - punkte[0].X, dz = punkte[1].Z - punkte[0].Z;
        float laenge = MathF.Sqrt(dx * dx + dz * dz);
        return laenge > 0 ? (dx / laenge, dz / laenge) : (0, 0);
    }
    public bool Ansagen
    {
        get => _einstellungen.NaviAnsagenAn;
        set
        {
            _einstellungen.NaviAnsagenAn = value;
            if (!value) _ansager.Schweig();
        }
    }

    /// <summary>Den Straßenstand in den Navistand stecken.</summary>
    void Setze(Navistand stand)
    {
        // Ist der Stand gelesen oder eigen, dieselben Straßen.
        stand = stand with { Strassen = _strassen };
        Stand = stand;
        Geaendert?.Invoke(stand);
    }

    public void Dispose()
    {
        _telemetrie.Geaendert -= AufStand;
        _route.Dispose();
    }

    /// <summary>
    /// Der Plan für die Ansagen: Anfang und Richtung der Route, die Hinweise
    /// mit ihrer Strecke vom Anfang und die Kreuzungen.
    /// </summary>
    sealed record Ansageplan(float AnfangX, float AnfangZ, float RichtungX,
        float RichtungZ, IReadOnlyList<(Manoever Hinweis, double Weltmeter)> Ziele,
        IReadOnlyList<double> Kreuzungen);
}

/// <summary>
/// Ein Foto des Spielfensters, ohne Spiel des Bildschirms.
/// </summary>
public static class Spielfoto
{
    struct Rahmen
    {
        public int Links, Oben, Rechts, Unten;
    }

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    static extern bool GetWindowRect(nint fenster, out Rahmen rahmen);

    [System.Runtime.InteropServices.DllImport("gdi32.dll")]
    static extern bool DeleteObject(nint objekt);

    /// <summary>Das Fenster des Spiels.</summary>
    public static nint Spiel() => Spielfenster.Finde();

    /// <summary>Das Bild des Spiels; ohne Spiel der Bildschirm. Fehlt beides,
    /// gibt es kein Foto.</summary>
    public static System.Windows.Media.Imaging.BitmapSource? Aufnehmen(nint spiel)
    {
        System.Drawing.Rectangle rand =
            spiel != System.IntPtr.Zero && GetWindowRect(spiel, out var rahmen) && rahmen.Rechts > rahmen.Links && rahmen.Unten > rahmen.Oben
                ? new(rahmen.Links, rahmen.Oben, rahmen.Rechts - rahmen.Links, rahmen.Unten - rahmen.Oben)
                : System.Windows.Forms.Screen.PrimaryScreen?.Bounds ?? System.Drawing.Rectangle.Empty;
        if (rand.Width <= 0 || rand.Height <= 0) return null;

        using System.Drawing.Bitmap fenster = new(rand.Width, rand.Height);
        using (var von = System.Drawing.Graphics.FromImage(fenster))
            von.CopyFromScreen(rand.Left, rand.Top, 0, 0, rand.Size);

        // GetHbitmap makes a GDI object that the caller owns; the finally block frees it even if
        // conversion fails.
        var hbitmap = fenster.GetHbitmap();
        try
        {
            var quelle = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbitmap,
                System.IntPtr.Zero, System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            // Freezing lets the image be used from a thread other than the one that took it.
            quelle.Freeze();
            return quelle;
        }
        finally { DeleteObject(hbitmap); }
    }
}
