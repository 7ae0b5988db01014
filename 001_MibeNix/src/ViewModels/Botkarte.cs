using D = MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>Eine Karte im Sortierer. Schaut nur durch auf die
/// <see cref="D.Botverdachtzeile" />.</summary>
public sealed class Botkarte
{
    /// <summary>
    /// Keeps only the row; every property below reads it again on each access.
    /// </summary>
    public Botkarte(D.Botverdachtzeile zeile) => Zeile = zeile;

    public D.Botverdachtzeile Zeile { get; }

    public int UserId => Zeile.UserId;
    public string Name => Zeile.Name;
    public int Punkte => Zeile.Punkte;
    public string Untertitel => Zeile.Untertitel;
    public string Gruende => Zeile.Gruendezeile;
    public string Standtext => Zeile.Standtext;
    public string Pruefer => Zeile.Prueferzeile;

    public bool IstOffen => Zeile.IstOffen;
    public bool IstErledigt => !Zeile.IstOffen;

    public bool Stark => Zeile.IstStark;
    /// <summary>
    /// 30 points splits Leicht from Auffaellig; Stark comes from the row, not from the points.
    /// </summary>
    public bool Auffaellig => !Zeile.IstStark && Zeile.Punkte >= 30;
    public bool Leicht => Zeile.Punkte < 30;

    /// <summary>0 … 1, für den kleinen Balken — 50 Punkte sind die
    /// Hälfte.</summary>
    public double Anteil => Math.Clamp(Zeile.Punkte / 100.0, 0.0, 1.0);

    /// <summary>Die Standfarbe am Ende der Kopfzeile.</summary>
    public bool StandGruen => Zeile.Stand == D.Botstand.Frei;
    /// <summary>
    /// Red for blocked, or for a strong suspect still open; a strong one already decided otherwise
    /// is not red.
    /// </summary>
    public bool StandRot => Zeile.Stand == D.Botstand.Gesperrt || (IstOffen && Stark);
    /// <summary>
    /// Yellow is whatever is neither green nor red.
    /// </summary>
    public bool StandGelb => !StandGruen && !StandRot;

    /// <summary>„letzte Fahrt 4" — oder, wenn noch nicht gefahren wurde,
    /// ehrlich „noch keine Fahrt".</summary>
    public string Fahrtzeile => Zeile.LetzteFahrt is { } fahrt
        ? $"letzte Fahrt {fahrt}"
        : "noch keine Fahrt";

    /// <summary>
    /// Shown against 100, the same scale Anteil uses.
    /// </summary>
    public string Punktetext => $"{Zeile.Punkte} von 100";

    /// <summary>Der Fuß jeder offenen Karte: wer geprüft hat, und ob schon einmal
    /// gefahren wurde.</summary>
    public string Fusszeile => Pruefer + " · " + Fahrtzeile;
}
