using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Der letzte bekannte Ort eines Fahrers, mit dem die Live-Karte vorbelegt wird.
///
/// UserId, Name, Kürzel, Spiel, die letzte Position in Weltkoordinaten und die Richtung, und GesehenUtc ist der
/// Zeitpunkt, zu dem die Position noch stimmte.
/// </summary>
public sealed record LetzterOrt(
    int UserId,
    string Name,
    string Kuerzel,
    int Spiel,
    double X,
    double Z,
    float Richtung,
    DateTime GesehenUtc);

/// <summary>
/// Das Gedächtnis der Live-Karte: Ein Fahrer, dessen LKW gerade nicht meldet, bleibt mit seinem letzten Punkt
/// auf der Karte stehen.
/// </summary>
public sealed class Livekartengedaechtnis
{
    /// <summary>
    /// Keyed by user ID, so each driver keeps exactly one last entry.
    /// </summary>
    private readonly Dictionary<int, FahrerStand> _letzte = new();

    /// <summary>
    /// Die Punkte des letzten Besuchs im Gedächtnis, noch ehe die erste Fahrerzeile kommt.
    ///
    /// Nur wo noch kein Stand liegt und der Ort taugt.
    /// </summary>
    public void Vorbelege(IEnumerable<LetzterOrt> orte)
    {
        foreach (var ort in orte)
        {
            // An entry already present is never overwritten, so live rows that came before keep
            // priority. Among duplicate IDs in orte, the first usable one wins.
            if (_letzte.ContainsKey(ort.UserId) || !Livekartenregeln.OrtTaugt(ort.X, ort.Z)) continue;
            // Any game value other than ATS falls back to ETS2.
            var spiel = Livekartenregeln.Spielname(ort.Spiel == (int)SpielArt.Ats ? SpielArt.Ats : SpielArt.Ets2);
            // The state NichtVerbunden makes Zeigbar false. A preloaded entry therefore appears
            // only through the remembered path, never as a live row.
            _letzte[ort.UserId] = new FahrerStand(ort.UserId, ort.Name, null, TelemetrieZustand.NichtVerbunden, spiel, 0)
            {
                Kuerzel = ort.Kuerzel,
                WeltX = ort.X,
                WeltZ = ort.Z,
                Richtung = ort.Richtung,
            };
        }
    }

    /// <summary>
    /// Die Zeilen, die die Karte für das gewählte Spiel zeichnet.
    ///
    /// Jeder zeigbare Fahrer, der kein Partner ist, wird gemerkt. Wer für das Spiel gerade nicht zeigbar ist, aber
    /// im Gedächtnis liegt, erscheint mit seinem letzten Stand, stehend und als zuletzt gesehen.
    /// </summary>
    public IReadOnlyList<FahrerStand> Zeige(IEnumerable<FahrerStand> fahrer, SpielArt spiel)
    {
        var zeigen = new List<FahrerStand>();
        var eigene = new HashSet<int>();
        foreach (var f in fahrer)
        {
            // Partners are never remembered. Others are stored if they are showable in either
            // game, so switching the selected game still finds them.
            if (!f.IstPartner && (Livekartenregeln.Zeigbar(f, SpielArt.Ets2) || Livekartenregeln.Zeigbar(f, SpielArt.Ats)))
                _letzte[f.UserId] = f;
            if (Livekartenregeln.Zeigbar(f, spiel))
            {
                zeigen.Add(f);
                // Users drawn live are noted here so their remembered copy is not added a second
                // time.
                eigene.Add(f.UserId);
            }
        }
        var name = Livekartenregeln.Spielname(spiel);
        foreach (var f in _letzte.Values)
        {
            // Only remembered entries whose game name matches the selected game are added.
            if (eigene.Contains(f.UserId) || f.Spiel != name) continue;
            // The copy shown has speed zero and is flagged as last seen. The stored entry itself
            // stays unchanged.
            zeigen.Add(f with { Tempo = 0, Zuletzt = true });
        }
        return zeigen;
    }
}

/// <summary>
/// Der Aufbau der Live-Karte.
/// </summary>
public static class Livekartenregeln
{
    /// <summary>Ab wieviel Meter Bewegung ein Stand in jedem Fall weitergemeldet wird.</summary>
    public const double Ortsschritt = 300;

    /// <summary>Ab hier ist eine Weltkoordinate kein Ort mehr.</summary>
    public const double Weltgrenze = 10_000_000;

    /// <summary>Das höchste Tempo, bei dem eine Lage noch taugt.</summary>
    public const float Hoechsttempo = 400;

    /// <summary>Der Takt, in dem der Leser liest.</summary>
    public static readonly TimeSpan Lesetakt = TimeSpan.FromMilliseconds(16);

    public static readonly TimeSpan Lageabstand = TimeSpan.FromMilliseconds(12);

    /// <summary>Wie lange ein Blinker nach dem letzten Aufleuchten noch als an gilt.</summary>
    public static readonly TimeSpan Blinkernachlauf = TimeSpan.FromMilliseconds(900);

    public static readonly TimeSpan Lichtauffrischung = TimeSpan.FromSeconds(1);

    public const double Lageschritt = 0.001;

    /// <summary>Die Zahlen je Glied des Gespanns: zwei Weltmeter, ein Winkel und zwei Maße.</summary>
    public const int Gespannwerte = 5;

    /// <summary>Die größte Maßzahl eines Gespannglieds.</summary>
    public const double Hoechstmass = 40;

    /// <summary>Die längste Anhängerkette.</summary>
    public const int Kettenlaenge = 16;

    /// <summary>Der Schlüssel eines Fahrers, der allein fährt.</summary>
    public const string OhneAnhaenger = "solo";

    /// <summary>Die Bits des Steuercodes, die als Licht gelten.</summary>
    public const int Lichtmaske = 383;

    public const int Spielzeitstufe = 5;

    /// <summary>Die Lichtbits eines Steuercodes.</summary>
    public static int Licht(int roh) => roh & Lichtmaske;

    /// <summary>
    /// Der Steuercode mit den Blinkern aus eigenen Angaben: 32 für links, 64 für rechts.
    /// </summary>
    public static int Licht(uint roh, bool linksBlinkt, bool rechtsBlinkt)
    {
        // Clears bits 5 to 7 of the raw code before setting the blinkers from the caller's flags.
        // Any blinker bit from the game is therefore replaced, never merged.
        var oben = roh & ~0b1110_0000u;
        if (linksBlinkt) oben |= 1u << 5;
        if (rechtsBlinkt) oben |= 1u << 6;
        return Licht((int)oben);
    }

    /// <summary>Ob ein Maß endlich und nicht größer als Hoechstmass ist.</summary>
    public static bool MassTaugt(double wert) => double.IsFinite(wert) && Math.Abs(wert) <= Hoechstmass;

    /// <summary>
    /// Ob die Weltmeter ein Ort sind. Null und Null heißt, es gibt keinen.
    /// </summary>
    public static bool OrtTaugt(double x, double z) => double.IsFinite(x) && double.IsFinite(z)
        && Math.Abs(x) < Weltgrenze && Math.Abs(z) < Weltgrenze && (x != 0 || z != 0);

    /// <summary>Ob Ort, Richtung und Tempo zusammen eine brauchbare Lage sind.</summary>
    public static bool LageTaugt(double x, double z, float richtung, float tempo) => OrtTaugt(x, z) && float.IsFinite(richtung) && float.IsFinite(tempo) && Math.Abs(tempo) <= Hoechsttempo;

    /// <summary>
    /// Die Anhängerkette klein geschrieben, oder leer, wenn sie zu lang ist oder andere Zeichen als Kleinbuchstaben,
    /// Ziffern und Unterstriche hat.
    /// </summary>
    public static string Kette(string? roh)
    {
        var kette = (roh ?? "").Trim().ToLowerInvariant();
        // The length limit applies after trimming and lowercasing.
        if (kette.Length > Kettenlaenge) return "";
        foreach (var zeichen in kette)
        {
            // A single disallowed character empties the whole chain rather than dropping that
            // character.
            if (!char.IsAsciiLetterLower(zeichen) && !char.IsAsciiDigit(zeichen) && zeichen != '_') return "";
        }
        return kette;
    }

    /// <summary>
    /// Die Gespannwerte, höchstens zehn Glieder, oder keine, sobald ein Glied nicht taugt.
    /// </summary>
    public static double[] Gespann(double[]? teile)
    {
        // 50 values are ten links of five values each. A partial link rejects the whole array.
        if (teile == null || teile.Length % Gespannwerte != 0 || teile.Length > 50) return Array.Empty<double>();
        for (var i = 0; i < teile.Length; i += Gespannwerte)
        {
            // One bad link discards every link, so callers get all links or none.
            if (!TeilTaugt(teile, i)) return Array.Empty<double>();
        }
        return teile;
    }

    /// <summary>
    /// Each link needs a real position, a finite angle of magnitude at most 2, and two dimensions
    /// within Hoechstmass.
    /// </summary>
    private static bool TeilTaugt(double[] teile, int i) => OrtTaugt(teile[i], teile[i + 1])
        && double.IsFinite(teile[i + 2]) && Math.Abs(teile[i + 2]) <= 2
        && MassTaugt(teile[i + 3]) && MassTaugt(teile[i + 4]);

    /// <summary>Der Hinweis, mit welchem Abo es die Live-Karte gibt.</summary>
    public static string Sperrtext => Anzeigetext.Text("Die Live-Karte gibt es mit dem Jahresabo für {0:N2} €.",
        (decimal)Overlaypakete.Info(OverlayPaket.ZwoelfMonate).Item3 / 100m);

    /// <summary>Der Name des Spiels, wie ihn der Fahrerstand führt.</summary>
    public static string Spielname(SpielArt spiel) => spiel == SpielArt.Ats ? "American Truck Simulator" : "Euro Truck Simulator 2";

    /// <summary>Ob der Fahrer auf der Karte des Spiels gezeigt werden kann.</summary>
    public static bool Zeigbar(this FahrerStand fahrer, SpielArt spiel) =>
        fahrer.HatOrt && fahrer.Zustand != TelemetrieZustand.NichtVerbunden && fahrer.Spiel == Spielname(spiel);

    /// <summary>Das Spiel, in dem die meisten zeigbaren Fahrer sind, bei Gleichstand ETS2, ohne Fahrer das übergebene.</summary>
    public static SpielArt Spiel(IEnumerable<FahrerStand> fahrer, SpielArt sonst)
    {
        var ets2 = 0;
        var ats = 0;
        foreach (var f in fahrer)
        {
            // The else means each driver is counted for one game at most.
            if (Zeigbar(f, SpielArt.Ets2)) ets2++;
            else if (Zeigbar(f, SpielArt.Ats)) ats++;
        }
        // With no showable drivers, the caller's fallback is kept.
        if (ets2 == 0 && ats == 0) return sonst;
        // A tie goes to ETS2. For example, 3 ETS2 and 3 ATS gives ETS2.
        return ats <= ets2 ? SpielArt.Ets2 : SpielArt.Ats;
    }
}

/// <summary>
/// Entscheidet, welcher Stand an die Karte weitergemeldet wird.
/// </summary>
public sealed class Meldeschranke
{
    /// <summary>Die Breite einer Tempostufe in km/h.</summary>
    public const int Tempostufe = 10;

    /// <summary>
    /// Wie lange ein unveränderter Stand höchstens ungemeldet bleibt.
    /// </summary>
    public static readonly TimeSpan Lebenszeichen = TimeSpan.FromSeconds(30);

    private string _wichtiges = "";
    private int _tempo;
    /// <summary>
    /// Starting at -1 makes the first call always report, because a real stage is never below 0.
    /// </summary>
    private int _stufe = -1;
    private DateTime _zuletzt = DateTime.MinValue;
    /// <summary>
    /// NaN marks that no position is known yet. The first usable position then counts as a
    /// movement.
    /// </summary>
    private double _x = double.NaN, _z = double.NaN;

    /// <summary>
    /// Ob der Stand weitergemeldet werden soll, führt ihn zugleich nach.
    ///
    /// Eine Bewegung ab Ortsschritt seit dem letzten Ort meldet immer.
    /// </summary>
    public bool Melden(string wichtiges, int tempo, DateTime jetzt, double x, double z)
    {
        // Movement is the straight-line distance in X and Z, measured against the last usable
        // position. For example, 200 m and 250 m give about 320 m, which reports.
        var bewegt = Livekartenregeln.OrtTaugt(x, z)
            && (double.IsNaN(_x) || Math.Sqrt((x - _x) * (x - _x) + (z - _z) * (z - _z)) >= Livekartenregeln.Ortsschritt);
        // Without movement, the other overload decides and records the state itself.
        if (!bewegt && !Melden(wichtiges, tempo, jetzt)) return false;
        // A movement report also records the state, so later change checks compare against it.
        if (bewegt) Merke(wichtiges, Math.Max(0, tempo) / Tempostufe, tempo, jetzt);
        // An unusable position leaves the previous anchor in place, so a later real move is still
        // measured from it.
        if (Livekartenregeln.OrtTaugt(x, z)) { _x = x; _z = z; }
        return true;
    }

    /// <summary>
    /// Ob der Stand weitergemeldet werden soll.
    ///
    /// Gemeldet wird bei anderem Wichtigen, einer anderen Tempostufe, beim Anhalten, und sonst nach Lebenszeichen.
    /// </summary>
    public bool Melden(string wichtiges, int tempo, DateTime jetzt)
    {
        // Negative speed falls into stage 0. For example, 57 km/h is stage 5.
        var stufe = Math.Max(0, tempo) / Tempostufe;
        // Stopping reports once, on the step from above 0 to 0 or less, even within stage 0.
        if (wichtiges != _wichtiges || stufe != _stufe || tempo <= 0 && _tempo > 0)
            return Merke(wichtiges, stufe, tempo, jetzt);
        // An unchanged state reports again after 30 s at the latest, and that report resets the
        // timer.
        return jetzt - _zuletzt >= Lebenszeichen && Merke(wichtiges, stufe, tempo, jetzt);
    }

    /// <summary>
    /// This always returns true, so it can end a report decision in a single expression.
    /// </summary>
    private bool Merke(string wichtiges, int stufe, int tempo, DateTime jetzt)
    {
        _wichtiges = wichtiges;
        _tempo = tempo;
        _stufe = stufe;
        _zuletzt = jetzt;
        return true;
    }
}
