namespace MibeNix.Auftragswache;

/// <summary>
/// Schreibt den Anhängerschaden über die Zeit mit, wie ein Kilometerzähler. Mit jedem Zuwachs des gemeldeten
/// Verschleißes steigt die Zahl, ein Rückgang zieht nichts ab. Der Platz gehört zur Mitschrift: Wechselt er, wird
/// der Zuwachs dieses Ticks nicht angesetzt, die Folge beginnt neu. Die Summe ist in Prozent, also von 0 bis 100.
/// </summary>
public sealed class Anhaengerschadenzaehler
{
    private float? _letzter;
    private int _platz = -1;

    /// <summary>Der angesammelte Anhängerschaden in Prozent, von null bis 100.</summary>
    public float Prozent { get; private set; }

    /// <summary>
    /// Schreibt aus dem aktuellen Tick den Zuwachs des Anhängerschadens fort. Ist kein Anhänger dran, reißt die Folge
    /// ab. Ist der Schaden nicht bekannt, wird nichts angesetzt und die Folge bleibt stehen.
    /// </summary>
    public void Beobachte(bool dran, bool bekannt, int platz, float verschleiss)
    {
        if (!dran)
        {
            Unterbrich();
            return;
        }
        // The baseline is kept, so the next known reading is compared with the last known one.
        if (!bekannt)
        {
            return;
        }
        // The reading is a fraction, so 0.42 becomes 42 percent.
        float jetzt = Math.Clamp(verschleiss * 100f, 0f, 100f);
        // Only a rise over the previous reading in the same slot counts; the first reading after a
        // break or slot change just sets the baseline. Example: 20 then 35 adds 15.
        if (_letzter is float letzt && platz == _platz && jetzt > letzt)
        {
            Prozent = Math.Min(100f, Prozent + jetzt - letzt);
        }
        // The baseline follows drops too, so 50, 30, 40 adds only 10.
        _letzter = jetzt;
        _platz = platz;
    }

    /// <summary>
    /// Bricht die Folge ab, ohne die Summe zu streichen. Der Folgetick beginnt neu anzusetzen.
    /// </summary>
    public void Unterbrich()
    {
        _letzter = null;
        _platz = -1;
    }

    /// <summary>Bricht die Folge ab und setzt die Summe auf null.</summary>
    public void Vergiss()
    {
        Unterbrich();
        Prozent = 0f;
    }
}
