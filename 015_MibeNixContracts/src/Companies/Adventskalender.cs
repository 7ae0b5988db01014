namespace MibeNix.Contracts.Companies;


/// Wer Türchen sehen darf und welches heute offensteht, so wie Backend und Desktop es rechnen.
public sealed record Adventsstand(bool Aktiv, Adventsgrund Grund, int Heute, int[] Geoeffnet, int[] Eingeloest)
{
    /// Wer den Kalender sieht: nur wer keinen Grund dagegen hat.
    public bool Berechtigt => Grund == Adventsgrund.Keiner;

    /// <summary>
    /// An opened door counts as Offen before any date check. When Heute is 0, every door that isn't
    /// open is Verpasst, and door 0 is Heute.
    /// </summary>
    public Adventszustand Zustand(int tag) => Geoeffnet.Contains(tag) ? Adventszustand.Offen
        : tag == Heute ? Adventszustand.Heute
        : tag >= Heute && Heute != 0 ? Adventszustand.Zu
        : Adventszustand.Verpasst;

    /// <summary>
    /// This is true only on a calendar day that is active and allowed but still unopened.
    /// </summary>
    public bool HeuteZu => Aktiv && Berechtigt && Heute > 0 && !Geoeffnet.Contains(Heute);

    /// <summary>
    /// An open door counts until it is redeemed, whatever its day.
    /// </summary>
    public bool HatOffene => Geoeffnet.Any(tag => !Eingeloest.Contains(tag));

    /// <summary>
    /// A door that is open but unredeemed only shows the dot while the calendar is active and the
    /// user is allowed to see it.
    /// </summary>
    public bool HatPunkt => HeuteZu || (Aktiv && Berechtigt && HatOffene);
}

/// Was hinter einem Türchen steckt (CAI-525). Art und Wert hat der Server so gestempelt, der Browser zeigt
/// nur an.
public sealed record Adventsgeschenk(int Tag, Adventsart Art, long Wert);

/// Was man sich zum Türchen wünscht: nur den Tag, nicht den Wunsch.
public sealed record Adventswunsch(int Tag);

/// Wo eine Schonkachel im Bild steht.
public readonly record struct Adventsort(double X, double Y);
