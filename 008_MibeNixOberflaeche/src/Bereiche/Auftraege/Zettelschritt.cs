namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

/// <summary>Der Schritt, zu dem ein Auftragszettel unterschrieben wird.</summary>
public enum Zettelschritt
{
    Annahme,
    Abgabe,
}
