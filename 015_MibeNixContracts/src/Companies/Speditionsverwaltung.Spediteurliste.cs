namespace MibeNix.Contracts.Companies;

/// <summary>
/// Die Spielregeln der Spediteurliste.
///
/// Hier steht, wer was sehen und was er anrichten darf — an einer Stelle,
/// nicht verteilt über jede Schaltfläche. Das Verwaltungsbrett und der
/// Abgang liegen hinter denselben Regeln: Wer den Knopf nicht sieht, einen
/// kleinen Grund aber wohl abschicken kann, ist selbst der Fehler.
/// </summary>
public static class Speditionsverwaltung
{
    public const int SperrgrundMindestens = 3;
    public const int SperrgrundHoechstens = 200;

    public const string NachName = "name";
    public const string NachKasse = "kasse";
    public const string NachMitgliedern = "mitglieder";
    public const string NachAktivitaet = "aktiv";

    /// Jeder Partner darf alle Speditionen sehen: es ist ein Brett, kein Geheimnis.
    public static bool DarfEinsehen(Systemrolle rolle) => rolle >= Systemrolle.Gehilfe;

    /// Eingreifen — sperren, aufheben — ist einem Staffmitglied vorbehalten.
    public static bool DarfEingreifen(Systemrolle rolle) => rolle >= Systemrolle.Betreuer;

    /// <summary>
    /// Editing a company is gated exactly like viewing it, not like locking it.
    /// </summary>
    public static bool DarfFirmaAendern(Systemrolle rolle) => DarfEinsehen(rolle);

    public static bool SperrgrundTaugt(string grund)
    {
        // Trimmed length must lie within 3 to 200 inclusive; null counts as empty.
        var laenge = (grund ?? "").Trim().Length;
        return laenge >= SperrgrundMindestens && laenge <= SperrgrundHoechstens;
    }

    /// Unbekannte Sortierwünsche fallen auf den Namen — fremder Input ist nie eine Fehlermeldung wert.
    public static string Sortierung(string wunsch) => wunsch switch
    {
        NachKasse or NachMitgliedern or NachAktivitaet => wunsch,
        _ => NachName
    };

    /// <summary>
    /// Cents go through decimal, so nothing is lost in the division; 123456 becomes "1,234.56 €" or
    /// "1.234,56 €" depending on the current culture, since N2 uses it.
    /// </summary>
    public static string Geld(long cents, string zeichen) => ((decimal)cents / 100m).ToString("N2") + " " + zeichen;
}
