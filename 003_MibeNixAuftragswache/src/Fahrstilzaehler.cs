/*
 * Accumulates driving-style figures for each sample taken while the game reports being on tour:
 * time driven above 5 km/h, time more than 10 km/h over a known limit, litres from small drops in
 * the tank reading, and hard braking found in a sliding window of recent speeds. Leaving the
 * on-tour state drops the time reference and the speed window but keeps all totals until Vergiss
 * resets them.
 */
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Auftragswache;

/// <summary>
/// Merkt sich den Fahrstil während eines Auftrags: Fahrzeit, Zeit über dem Tempolimit,
/// Vollbremsungen und Kraftstoffverbrauch.
/// </summary>
public sealed class Fahrstilzaehler
{
    /// <summary>
    /// Time of the previous on-tour sample; null after leaving the tour, so the next sample adds no
    /// time.
    /// </summary>
    private DateTime? _zuletzt;
    /// <summary>
    /// Recent (time, speed) samples inside Fahrstilregeln.Bremsfenster, used to find the top speed
    /// before a drop.
    /// </summary>
    private readonly Queue<(DateTime JetztZeit, int KmH)> _verlauf = new();
    private DateTime _gesperrtBis = DateTime.MinValue;
    /// <summary>
    /// -1 marks that there is no usable previous tank reading.
    /// </summary>
    private float _tankVorher = -1f;

    private static readonly TimeSpan HoechsterSchritt = TimeSpan.FromSeconds(2);

    /// <summary>Größter Verbrauch zwischen zwei Ständen, der noch gezählt wird. Ein Sprung über
    /// dieser Grenze zählt nicht als Verbrauch.</summary>
    public const float HoechsterVerbrauchJeBild = 2f;

    public double FahrSekunden { get; private set; }
    public double ZuSchnellSekunden { get; private set; }
    public int Vollbremsungen { get; private set; }
    public double Liter { get; private set; }

    public void Beobachte(TelemetrieStand stand, DateTime jetzt)
    {
        if (stand.Zustand != TelemetrieZustand.AufTour)
        {
            _zuletzt = null;
            _verlauf.Clear();
            return;
        }
        // Example: samples 1 s apart at 80 km/h with limit 60 add 1 s to both totals; with limit
        // 75 only FahrSekunden grows, since 80 is not above 85. A gap over 2 s adds nothing but
        // still moves the reference. A limit of 0 never counts as speeding.
        if (_zuletzt is { } frueher && jetzt - frueher is { } spanne
            && spanne > TimeSpan.Zero && spanne <= HoechsterSchritt && stand.Tempo > 5)
        {
            FahrSekunden += spanne.TotalSeconds;
            if (stand.TempoLimit > 0 && stand.Tempo > stand.TempoLimit + 10)
            {
                ZuSchnellSekunden += spanne.TotalSeconds;
            }
        }
        _zuletzt = jetzt;
        // Fuel and braking are checked on every on-tour sample, even when standing or after a long
        // gap.
        ZaehleVerbrauch(stand.TankLiter);
        PruefeBremsung(stand.Tempo, jetzt);
    }

    private void ZaehleVerbrauch(float tank)
    {
        if (tank <= 0)
        {
            _tankVorher = -1;
            return;
        }
        var spanne = _tankVorher - tank;
        // Example: 100.0 then 99.7 adds 0.3 L; a rise from refuelling, or a drop of 2 L or more,
        // only moves the reference.
        if (_tankVorher > 0 && spanne > 0 && spanne < HoechsterVerbrauchJeBild)
        {
            Liter += spanne;
        }
        _tankVorher = tank;
    }

    private void PruefeBremsung(int tempo, DateTime jetzt)
    {
        _verlauf.Enqueue((jetzt, tempo));
        while (_verlauf.Count > 0 && jetzt - _verlauf.Peek().JetztZeit > Fahrstilregeln.Bremsfenster)
        {
            _verlauf.Dequeue();
        }
        if (jetzt < _gesperrtBis)
        {
            return;
        }
        // Example: a window holding 70, 65 and 42 km/h gives 70 − 42 = 28, at least 25, so one
        // braking counts; 50 down to 30 is only 20.
        var schnellsteBisher = _verlauf.Max(eintrag => eintrag.KmH);
        if (schnellsteBisher < 40)
        {
            return;
        }
        var neuesTempo = tempo;
        if (schnellsteBisher - neuesTempo < 25)
        {
            return;
        }
        Vollbremsungen++;
        // The lockout and the cleared window keep one long slowdown from being counted again on
        // the following samples.
        _gesperrtBis = jetzt + Fahrstilregeln.Bremssperre;
        _verlauf.Clear();
    }

    /// <summary>Setzt alle Zählungen zurück.</summary>
    public void Vergiss()
    {
        _zuletzt = null;
        _verlauf.Clear();
        _gesperrtBis = DateTime.MinValue;
        _tankVorher = -1;
        FahrSekunden = 0;
        Liter = 0;
        ZuSchnellSekunden = 0;
        Vollbremsungen = 0;
    }
}
