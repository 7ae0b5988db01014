using System;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Die Aktion so, wie die Unternehmensverwaltung sie einstellt.
/// </summary>
public sealed record Aktionswunsch(bool An, string Titel, decimal Faktor, DateTime? Ab, DateTime? Bis);
