namespace MibeNix.Contracts.Dispo;

// Ein ganzer Plan wie der Fahrer ihn sich denkt, Etappe fuer Etappe
public sealed record Etappenplanwunsch(Etappenwunsch[] Etappen);
