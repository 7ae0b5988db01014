namespace MibeNix.Contracts.Wartung;

/// <summary>
/// Zuordnung der Schäden auf <see cref="Verschleisskanal"/> und die Rechnung für die Anzeige.
/// </summary>
public static class Verschleissregeln
{
    /// <summary>Anteil, den die Spielwerkstatt ausheilt.</summary>
    public const float Spielwerkstattanteil = 0.5f;

    /// <summary>Kanal eines Teils.</summary>
    public static Verschleisskanal KanalFuer(Ersatzteil teil) => teil switch
    {
        Ersatzteil.Reifenset => Verschleisskanal.Reifen,
        Ersatzteil.Getriebe => Verschleisskanal.Getriebe,
        Ersatzteil.Windschutzscheibe => Verschleisskanal.Kabine,
        Ersatzteil.Motor or Ersatzteil.Lichtmaschine or Ersatzteil.Luftaufbereitungsanlage => Verschleisskanal.Motor,
        _ => Verschleisskanal.Fahrgestell
    };

    /// <summary>Spalte des Verschleißes je Kanal.</summary>
    public static string LkwSpalte(Verschleisskanal kanal) => kanal switch
    {
        Verschleisskanal.Motor => "VerschleissMotor",
        Verschleisskanal.Reifen => "VerschleissReifen",
        Verschleisskanal.Getriebe => "VerschleissGetriebe",
        Verschleisskanal.Kabine => "VerschleissKabine",
        _ => "VerschleissFahrgestell"
    };

    /// <summary>Spalte der Basis je Kanal.</summary>
    public static string LkwBasisSpalte(Verschleisskanal kanal) => kanal switch
    {
        Verschleisskanal.Motor => "BasisMotor",
        Verschleisskanal.Reifen => "BasisReifen",
        Verschleisskanal.Getriebe => "BasisGetriebe",
        Verschleisskanal.Kabine => "BasisKabine",
        _ => "BasisFahrgestell"
    };

    /// <summary>Angezeigter Wert aus gemeldetem Stand und Basis. Liegt die Meldung unter der Basis, gilt sie unverändert.</summary>
    public static float Angezeigt(float gemeldet, float basis) => gemeldet >= basis ? gemeldet - basis : gemeldet;

    /// <summary>
    /// Neue Basis nach einer Meldung: fällt die Meldung unter die Basis, beginnt die Basis bei null.
    /// </summary>
    public static float NeueBasisNachMeldung(float gemeldet, float basis) => gemeldet >= basis ? basis : 0;

    /// <summary>
    /// Neue Basis nach der Spielwerkstatt: Anzeige und alte Basis zusammen.
    /// </summary>
    public static float NeueBasisNachReparatur(float angezeigt, float basis) => angezeigt + basis;

    /// <summary>
    /// Schreibt Verschleiß und Basis nach einer Meldung fort.
    /// </summary>
    public static (float Neu, float Basis) Fortschreiben(float bisher, float basis, float gemeldet)
    {
        // The reported value is absolute, while the stored wear is counted relative to the base.
        float wahrerStand = bisher + basis;
        // Rising or equal reports keep the base and store only the increase over it.
        if (gemeldet >= wahrerStand)
        {
            // Meldung nicht unter dem bisherigen Stand, die Basis bleibt
            return (gemeldet - basis, basis);
        }

        // Meldung unter dem Stand: die Hälfte des Rückgangs geht vom Verschleiß ab
        float weggebrannt = System.Math.Min(bisher, wahrerStand - gemeldet);
        // Only half the drop is removed: stored 40 + base 10, a report of 30 gives a drop of 20,
        // leaving 30.
        float rest = System.Math.Max(0, bisher - weggebrannt * Spielwerkstattanteil);
        // The base is set so that base + rest equals the report again: 30 − 30 = 0.
        return (rest, gemeldet - rest);
    }
}
