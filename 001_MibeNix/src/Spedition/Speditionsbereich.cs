namespace MibeNix.Spedition;

/// <summary>Die einziehbaren Hindernisse der Einführung.</summary>
public enum Hindernissprung { Auftraege, Dispo, Werkstatt }

/// <summary>Die Bereiche des Spedition-Fensters.</summary>
public enum Speditionsbereich { Allgemein, Personal, Bewerbungen, Partnerschaft, Niederlassungen, Wartung, ApiZugang, Jobagentur }

/// <summary>
/// Implementations receive only text. The interface offers no way to read the clipboard back.
/// </summary>
public interface IZwischenablage
{
    void Kopiere(string text);
}
