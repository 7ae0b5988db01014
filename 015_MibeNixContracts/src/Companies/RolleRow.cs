using System;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>Eine Rolle der Spedition, wie die Übersicht sie zeigt.</summary>
/// <param name="Mitglieder">Wie viele Mitglieder die Rolle trägt.</param>
/// <param name="Bruttolohn">Der Lohn der Rolle.</param>
/// <param name="Reihenfolge">Die Reihenfolge auf der Übersicht.</param>
public sealed record RolleRow(
    int Id,
    string Name,
    string Farbe,
    long Rechte,
    bool IstStandard,
    bool IstInhaberrolle,
    int Mitglieder,
    decimal Bruttolohn,
    int Reihenfolge)
{
    /// <summary>Ob die Rolle frei entfernt werden darf.</summary>
    /// <remarks>
    /// Die Leitung und die Standardrolle nie. Eine Rolle, die noch Mitglieder
    /// trägt, auch nicht: diese Leute müssten zuerst umgesetzt werden, sonst
    /// steht der Arbeitsvertrag ohne Rang da.
    /// </remarks>
    public bool Loeschbar => !IstInhaberrolle && !IstStandard && Mitglieder == 0;

    /// <summary>Wie viele Rechte die Rolle hat.</summary>
    public int Rechtezahl => Zaehle(IstInhaberrolle ? Rechtekatalog.Alle : Rechte);

    /// <summary>
    /// This counts catalog entries, not bits. A bundle entry that Erlaubt accepts counts in
    /// addition to its single rights, so the result can exceed the number of set bits. The owner
    /// role is always counted against Rechtekatalog.Alle, whatever is stored in Rechte.
    /// </summary>
    private static int Zaehle(long wert) =>
        Rechtekatalog.AlleEintraege.Count(eintrag => Rechtekatalog.Erlaubt(wert, eintrag.Wert));
}
