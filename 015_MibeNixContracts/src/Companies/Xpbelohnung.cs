namespace MibeNix.Contracts.Companies;

/// <summary>
/// Die Belohnung einer bezahlten Fahrt — die Zahlen stehen in `GET /xp`, der Client
/// rechnet nichts davon nach und nennt keine eigene Stufentabelle.
///
/// `Art` sagt, was der Punkt für einen Wert trägt: `gratis` ist eine Leistung die
/// nichts kostet, `rabatt` eine die nur den Preis senkt.
/// </summary>
/// <param name="Wert">Ein Euro- oder Prozentbetrag als Text, wenn die Art allein nicht genug sagt (Fahrer-LKW: 1 €/km Abzug)</param>
public sealed record Xpbelohnung(string Schluessel, string Art, string Name, int Level, string Wert = "");
