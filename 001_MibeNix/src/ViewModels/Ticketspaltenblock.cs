using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Eine Spalte der Ticketübersicht samt ihren Karten.
/// <para>
/// <b>REGEL:</b> Die Spalte kommt vom Dienst in der
/// richtigen Reihenfolge; die Oberfläche sortiert
/// nichts und erfindet nichts dazu.
/// </para>
/// </summary>
/// <param Name="Spalte">Der Reiter.</param>
/// <param Name="Titel">Der Anzeigename.</param>
/// <param Name="Erklaerung">Der Satz darunter.</param>
/// <param Name="Karten">Die Tickets, in Dienstfolge.</param>
public sealed record Ticketspaltenblock(
    Ticketspalte Spalte,
    string Titel,
    string Erklaerung,
    IReadOnlyList<Ticket> Karten)
{
    /// <summary>Wie viele Karten in der Spalte stehen.</summary>
    public int Anzahl => Karten.Count;

    /// <summary>Ob die Spalte leer ist.</summary>
    public bool Leer => Karten.Count == 0;

    /// <summary>
    /// Ob die Zahl als Achtung zu lesen ist.
    /// <para>
    /// Das trifft nur die aufgeschobene Spalte mit
    /// mindestens einer Karte. Die übrigen Spalten
    /// zählen auf Neutral; rot auf Null wäre Lärm.
    /// </para>
    /// </summary>
    public bool ZahlRot =>
        Spalte == Ticketspalte.Aufgeschoben && Karten.Count > 0;

    /// <summary>
    /// Ob die Zahl als Gut zu lesen ist.
    /// <para>
    /// Nur die Erledigt-Spalte.
    /// </para>
    /// </summary>
    public bool ZahlGruen => Spalte == Ticketspalte.Erledigt;

    /// <summary>
    /// Ob die Zahl neutral bleibt – weder Achtung noch Gut.
    /// <para>
    /// Auch eine leere aufgeschobene Spalte; eine gefüllte
    /// aufgeschobene Spalte ist <see cref="ZahlRot" />.
    /// </para>
    /// </summary>
    public bool ZahlGrau => !ZahlRot && !ZahlGruen;
}
