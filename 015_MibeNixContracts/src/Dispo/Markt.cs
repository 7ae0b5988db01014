namespace MibeNix.Contracts.Dispo;

/// <summary>Eine Verladestelle, für den Markt zusammengefasst.</summary>
public sealed record Angebotsstelle(int Spiel, string Stadt, string Firma, Ladungsart Ladung, int Anzahl);

/// <summary>Alle Angebote zu einer Ladungsart.</summary>
public sealed record Marktzahl(Ladungsart Ladung, int Anzahl);

/// <summary>Was der Spieler am Markt eingestellt hat. <see langword="null"/> heißt, die jeweilige Bedingung gilt nicht.</summary>
public sealed record Marktanfrage(int Spiel, string Suche = "", string? Von = null, string? VonFirma = null, string? Nach = null, string? Fracht = null, Ladungsart? Ladung = null, Ladungsart[]? Passend = null,
  Marktspalte Spalte = Marktspalte.Wert, bool Absteigend = true, int Heute = 1, int Gross = 1, int Weitere = 1);
