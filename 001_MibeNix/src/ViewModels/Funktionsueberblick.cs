using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Eine Wertungsstufe mit ihrer Anzahl sowie, ob sie die aktive Stufe ist.
/// </summary>
public sealed record Funktionsstufenfeld(Funktionsstufe Stufe, int Anzahl, bool An)
{
    /// <summary>Stufenname (rot/gelb/grün).</summary>
    public string Name => Funktionsregeln.Stufenname(Stufe);
    /// <summary>True wenn die Stufe nicht aktiv ist.</summary>
    public bool Frei => !An;
    /// <summary>
    /// True only when the field is active and its stage matches. An inactive field therefore has
    /// AnAus, AnBeta and AnAlle all false, which is the same as Frei. An active field has exactly
    /// one of the three set.
    /// </summary>
    private bool AufStufe(Funktionsstufe stufe) => An && Stufe == stufe;
    /// <summary>Aktiv und Stufe rot.</summary>
    public bool AnAus => AufStufe(Funktionsstufe.Rot);
    /// <summary>
    /// Active and the stage is yellow.
    /// </summary>
    public bool AnBeta => AufStufe(Funktionsstufe.Gelb);
    /// <summary>
    /// Active and the stage is green.
    /// </summary>
    public bool AnAlle => AufStufe(Funktionsstufe.Gruen);
}

/// <summary>
/// Ein Planziel: ein Wertungsstufen-Name (rot/gelb/grün).
/// </summary>
public sealed record Funktionsplanziel(Funktionsstufe Stufe)
{
    /// <summary>Der Stufenname (rot/gelb/grün).</summary>
    public string Name => Funktionsregeln.Stufenname(Stufe);
    /// <summary>Angezeigter Text = der Stufenname.</summary>
    public override string ToString() => Name;
}

/// <summary>
/// Rückfrage zu einem Bereich: aktuelle Stufe der Karte, Zielstufe und ein
/// zusätzlicher Folgetext.
/// </summary>
public sealed record Funktionsrueckfrage(Funktionskarte Karte, Funktionsstufe Ziel, string Folgetext)
{
    /// <summary>Name des Bereichs.</summary>
    public string Name => Karte.Name;
    /// <summary>Lesbarer Name der aktuellen Stufe (Altstand).</summary>
    public string Altname => Karte.Stufenname;
    /// <summary>Lesbarer Name der Zielstufe.</summary>
    public string Zielname => Funktionsregeln.Stufenname(Ziel);

    /// <summary>Altstand ist rot.</summary>
    public bool AltRot => Karte.Stufe == Funktionsstufe.Rot;
    /// <summary>Altstand ist gelb.</summary>
    public bool AltGelb => Karte.Stufe == Funktionsstufe.Gelb;
    /// <summary>Altstand ist grün.</summary>
    public bool AltGruen => Karte.Stufe == Funktionsstufe.Gruen;
    /// <summary>Zielstand ist rot.</summary>
    public bool ZielRot => Ziel == Funktionsstufe.Rot;
    /// <summary>Zielstand ist gelb.</summary>
    public bool ZielGelb => Ziel == Funktionsstufe.Gelb;
    /// <summary>Zielstand ist grün.</summary>
    public bool ZielGruen => Ziel == Funktionsstufe.Gruen;
}
