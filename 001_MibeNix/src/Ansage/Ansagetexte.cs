namespace MibeNix.Ansage;

/// <summary>
/// Die Texte, die die App ansagt. Jede Ansage ist ein eigener kleiner Satz
/// mit klarem Schluss.
/// </summary>
public static class Ansagetexte
{
    public const string Gestartet = "Auftrag wurde erfolgreich gestartet.";
    public const string GestartetMitAbweichung = "Auftrag gestartet. LKW-Abweichung erkannt, Mietkosten werden berechnet.";
    public const string Fortgesetzt = "Der Auftrag wurde fortgesetzt.";
    public const string Abgeliefert = "Auftrag wurde erfolgreich abgeliefert.";
    public const string Abgebrochen = "Auftrag abgebrochen.";
    public const string Pausiert = "Der Auftrag wurde pausiert.";

    /// <summary>
    /// A cargo mismatch pauses the job, so this sentence pairs with the paused state rather than
    /// with cancellation.
    /// </summary>
    public const string FrachtPasstNicht = "Fracht stimmt nicht überein. Auftrag pausiert.";
    public const string AbschlussFehlgeschlagen = "Auftragsabschluss fehlgeschlagen. MibeNix versucht es erneut.";
    public const string Bewerbung = "Neue Bewerbung eingegangen.";
    public const string MietLkwGesperrt = "Du darfst mit gemieteten LKW keine Fracht fahren.";
    public const string KeinLkwZugewiesen = "Dir ist kein LKW zugewiesen. Ohne zugewiesenen LKW (Kauf oder Miete) kannst du keine Fracht fahren.";
    public const string LkwPasstNicht = "Du fährst nicht mit dem LKW, der dir zugewiesen ist.";

    // Zwei Ansagen, die den Text ohne zugewiesenen LKW je Spiel ausführen. Ein
    // LKW aus dem anderen Spiel zählt dafür nicht.
    public const string KeinLkwEts = "Dir ist in Euro Truck Simulator 2 kein LKW zugewiesen. Ohne zugewiesenen LKW (Kauf oder Miete) kannst du keine Fracht fahren. Ein LKW aus dem anderen Spiel zählt dafür nicht.";
    /// <summary>
    /// Worded the same as the Euro Truck Simulator 2 sentence except for the game name, so the two
    /// announcements stay parallel.
    /// </summary>
    public const string KeinLkwAts = "Dir ist in American Truck Simulator kein LKW zugewiesen. Ohne zugewiesenen LKW (Kauf oder Miete) kannst du keine Fracht fahren. Ein LKW aus dem anderen Spiel zählt dafür nicht.";

    public const string ErstAnhalten = "Halte kurz an. Der Auftragszettel zum Unterschreiben kommt erst im Stand, damit er dir beim Fahren nicht dazwischenkommt.";
    public const string FahrtLaeuftSchon = "Die Fahrt läuft schon. Sie wird nicht mehr eingetragen, der nächste Auftrag zählt wieder.";

    public const string KeinAnhaenger = "Kein Anhänger angekuppelt.";
    public const string KeineFracht = "Das Spiel meldet keine Fracht.";
    public const string AnhaengerLeer = "Der Anhänger ist leer.";
    public const string WartetAufsBeladen = "Der Auflieger ist noch nicht beladen. Der Auftrag zählt ab dem Beladen.";
    public const string KeinZiel = "Das Spiel meldet kein Ziel.";
    public const string KeineStartstadt = "Das Spiel meldet keine Startstadt.";
    public const string Geldmod = "Tour kann nicht eingetragen werden, weil ein nicht erlaubter Geld-Mod aktiv ist.";

    /// <summary>
    /// Gibt die Fehlermeldung als gesprochenen Text zurück. Der Grund aus dem
    /// API wird auf eine Zeile von höchstens 120 Zeichen gekürzt; ohne Grund
    /// kommt die Meldung zum fehlgeschlagenen Abschluss.
    /// </summary>
    public static string Fehler(string grund)
    {
        // An empty reason falls back to the failed-completion sentence, but a reason of only
        // whitespace passes this check and comes back empty after trimming.
        return grund.Length == 0 ? AbschlussFehlgeschlagen : Kurz(grund);
    }

    // Ein Grund aus dem API kann Zeilenumbrüche enthalten und lang sein.
    private static string Kurz(string grund)
    {
        // Carriage returns and line feeds become spaces so a multi-line reason is read as one
        // sentence; a CRLF pair turns into two spaces.
        string satz = grund.Replace('\r', ' ').Replace('\n', ' ').Trim();
        // The 120-character cap applies after trimming, so leading or trailing whitespace never
        // uses up the limit; a 150-character reason keeps its first 120 characters.
        return satz.Length > 120 ? satz.Substring(0, 120) : satz;
    }
}
