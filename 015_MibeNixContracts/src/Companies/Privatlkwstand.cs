namespace MibeNix.Contracts.Companies;

/// <summary>Eine Werkstatt-Niederlassung für Privat-LKW (SR6) nach Ort und Spiel, mit der Angabe, ob Reifen da sind.</summary>
public sealed record Privatwerkstatt(int NiederlassungId, string Stadt, int Spiel, bool ReifenDa);

/// <summary>Der Privat-LKW-Auszug "Meine LKW" (SR6) mit Katalog und eigenen Wagen.</summary>
/// <param name="Werkstaetten">Die Werkstätten, in denen repariert werden kann (SR7).</param>
/// <param name="Darlehensgeber">Der Name des Darlehensgebers für den Angebotstext (29.0).</param>
/// <param name="Darlehen">Die Darlehen auf eigene LKW, je zugeordnet über <see cref="Lkwdarlehen.WagenId"/>.</param>
public sealed record Privatlkwstand(IReadOnlyList<Privatkatalogwagen> Katalog, IReadOnlyList<Privatwagen> Eigene,
    IReadOnlyList<Privatwerkstatt>? Werkstaetten = null, bool DarlehenMoeglich = false, string? Darlehensgeber = null,
    IReadOnlyList<Lkwdarlehen>? Darlehen = null);

/// <summary>Ein Kauf am Privat-LKW-Auszug (SR2) nach Katalognummer, wahlweise mit Darlehen (35.0).</summary>
public sealed record Privatlkwkauf(int DefinitionId, bool MitDarlehen = false);
