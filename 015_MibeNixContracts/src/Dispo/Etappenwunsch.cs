namespace MibeNix.Contracts.Dispo;

// Eine Etappe wie der Fahrer sie vorschlaegt
public sealed record Etappenwunsch(Etappenart Art, string Von, string Nach, decimal Tonnen,
    string VonFirma = "", string NachFirma = "", int? FahrerId = null);
