namespace MibeNix.Contracts.Companies;

/// <summary>Ein einzelnes Recht mit Name, Erklärung und ob es gefährlich ist.</summary>
public sealed record Rechteeintrag(Recht Wert, string Name, string Erklaerung, bool Gefahr = false);

/// <summary>Eine Gruppe von Rechten mit Name und Erklärung.</summary>
public sealed record Rechtegruppe(string Name, string Erklaerung, IReadOnlyList<Rechteeintrag> Eintraege);
