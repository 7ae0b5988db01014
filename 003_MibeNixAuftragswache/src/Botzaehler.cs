using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Auftragswache;

/// <summary>
/// Zählt die Merkmale einer Fahrt, an denen sich ein Bot von einem Menschen unterscheidet: die
/// längste Fahrzeit ohne Tastendruck und ohne Tempomat, die Gleichmäßigkeit des Tempos
/// (<b>Taktwert</b>) und den Anteil der schnellen Fahrzeit mit Tempomat (<b>Tempomat-Anteil</b>).
/// </summary>
public sealed class Botzaehler
{
    /// <summary>Bis zu diesem Tempo gilt der Wagen als stehend.</summary>
    public const int StillstandKmh = 3;

    /// <summary>Ab diesem Tempo zählt die Fahrt als schnell.</summary>
    public const int SchnellKmh = 20;

    /// <summary>
    /// Declared but not read by any shown code; the pause rule uses MindestSchnellSekunden instead.
    /// </summary>
    public const int PauseSekunden = 60;

    /// <summary>Mindestzahl der Tempoproben, bevor ein Taktwert gemeldet wird.</summary>
    public const int MindestStichproben = 480;

    /// <summary>
    /// Mindestzeit schneller Fahrt für den Tempomat-Anteil; ebenso die Standzeit, ab der die Ruhe
    /// neu beginnt.
    /// </summary>
    public const double MindestSchnellSekunden = 60;

    /// <summary>Ein Tastendruck innerhalb so vieler Sekunden beendet die Ruhe.</summary>
    public const double TastenFenster = 0.5;

    /// <summary>
    /// Gaps longer than this, or clock steps backwards, count as zero time, so a stalled or resumed
    /// feed adds no idle or fast seconds.
    /// </summary>
    private static readonly TimeSpan HoechsterSchritt = TimeSpan.FromSeconds(2);

    /// <summary>Längste Ruhe in Sekunden; null, solange keine Tastenzeit bekannt ist.</summary>
    public int? LaengsteRuheSek => _tasteBekannt ? (int)Math.Round(_laengsteRuhe) : null;

    /// <summary>Streuung des Tempos im Verhältnis zum Mittel, über schnelle Fahrt ohne Tempomat;
    /// null bei zu wenig Proben.</summary>
    public float? Taktwert =>
        _anzahl >= MindestStichproben && _mittel > 0
            ? (float)Math.Round(Math.Sqrt(_summeQuadrate / _anzahl) / _mittel, 4)
            : null;

    /// <summary>Anteil der fahrenden Zeit über 20 km/h, in der die Cruise Control lief.</summary>
    public float? TempomatProzent
    {
        get
        {
            // Below 60 s of fast driving the share would swing too much, so no value is given;
            // this also avoids dividing by zero.
            if (_schnellSek < MindestSchnellSekunden)
            {
                return null;
            }
            return (float)Math.Round(_tempomatSek / _schnellSek * 100.0, 1);
        }
    }

    /// <summary>Ob während der Beobachtung ein Eingriff aktiv war.</summary>
    public bool Ausgenommen => _eingriff;

    private DateTime? _zuletzt;
    private double _ruhe;
    private double _laengsteRuhe;
    private double _stehtSek;
    private bool _tasteBekannt;
    private bool _eingriff;
    private double _schnellSek;
    private double _tempomatSek;

    public void Beobachte(TelemetrieStand stand, DateTime jetzt, TimeSpan? seitLetzterTaste, bool eingriffAktiv)
    {
        // Leaving a job resets only the step clock and the running idle and standing values; the
        // longest idle, the sums and the intervention flag are kept until Vergiss.
        if (stand.Zustand != TelemetrieZustand.AufTour)
        {
            _zuletzt = null;
            _ruhe = 0;
            _stehtSek = 0;
            return;
        }

        var schritt = 0.0;
        if (_zuletzt is { } frueher)
        {
            var delta = jetzt - frueher;
            if (delta > TimeSpan.Zero && delta <= HoechsterSchritt)
            {
                schritt = delta.TotalSeconds;
            }
        }
        _zuletzt = jetzt;
        if (eingriffAktiv)
        {
            _eingriff = true;
        }

        if (seitLetzterTaste is { } taste)
        {
            _tasteBekannt = true;
            // A press counts if it happened within this frame's step, or within half a second when
            // steps are shorter, so presses between samples are not missed.
            if (taste.TotalSeconds < Math.Max(schritt, TastenFenster))
            {
                _ruhe = 0;
            }
        }

        if (stand.Tempo <= StillstandKmh)
        {
            // Standing seconds pile up across frames; once they reach 60 s the idle run restarts,
            // so a long stop splits one idle stretch into two.
            _stehtSek += schritt;
            // Langes Stehen beendet die Ruhe
            if (_stehtSek >= MindestSchnellSekunden)
            {
                _ruhe = 0;
            }
        }
        else
        {
            // Any movement above 3 km/h resets the standing clock, so a stop must be one unbroken
            // 60 s to end the idle run.
            _stehtSek = 0;
            var cruise = stand.Tempomat > 0;
            if (stand.Tempo > SchnellKmh)
            {
                _schnellSek += schritt;
                if (cruise)
                {
                    _tempomatSek += schritt;
                }
            }
            // With cruise control on, the idle run neither grows nor resets, and no speed sample
            // is taken; only manual fast driving feeds the Taktwert.
            if (cruise)
            {
                return;
            }

            _ruhe += schritt;
            _laengsteRuhe = Math.Max(_laengsteRuhe, _ruhe);
            if (stand.Tempo > SchnellKmh)
            {
                ZaehleTempo(stand.Tempo);
            }
        }
    }

    /// <summary>Welfords Fortschreibung: Mittel und Quadratsumme, ohne die Proben zu behalten.</summary>
    private void ZaehleTempo(int tempo)
    {
        // Example: samples 80 then 90 give mean 85 and sum of squares 50, so the spread is
        // sqrt(50/2)/85 ≈ 0.0588.
        _anzahl++;
        var rest = tempo - _mittel;
        _mittel += rest / _anzahl;
        _summeQuadrate += rest * (tempo - _mittel);
    }

    private double _summeQuadrate;
    private long _anzahl;
    private double _mittel;

    /// <summary>Setzt alle Zählungen zurück.</summary>
    public void Vergiss()
    {
        _zuletzt = null;
        _ruhe = 0;
        _laengsteRuhe = 0;
        _stehtSek = 0;
        _tasteBekannt = false;
        _eingriff = false;
        _schnellSek = 0;
        _tempomatSek = 0;
        _anzahl = 0;
        _mittel = 0;
        _summeQuadrate = 0;
    }
}
