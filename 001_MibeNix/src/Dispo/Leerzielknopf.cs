namespace MibeNix.Dispo;

/// <summary>
/// Ein anwählbarer Leerziel-Button: Zeile + Ziel am Trailer,
/// plus Stadt/Firma/Art direkt ablesbar für die Anzeige.
/// </summary>
public sealed record Leerzielknopf(Trailerzeile Zeile, MibeNix.Contracts.Dispo.Leerziel Ziel)
{
    /// <summary>
    /// These pass-throughs read Ziel on every access, so the display always shows the destination's
    /// current values; Firmatext below requires Firma non-null.
    /// </summary>
    public string Stadt => Ziel.Stadt;
    public string Firma => Ziel.Firma;
    public string Art => Ziel.Art;
    public bool Waehlbar => Ziel.Waehlbar;
    public string Hinweis => Ziel.Hinweis;

    /// <summary>Firma in Klammern, falls gesetzt.</summary>
    public string Firmatext => Firma.Length > 0 ? "(" + Firma + ")" : "";
}
