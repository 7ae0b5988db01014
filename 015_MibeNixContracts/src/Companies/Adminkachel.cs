namespace MibeNix.Contracts.Companies;


/// Was eine Kachel in der Adminansicht anzeigt.
public sealed record Adminkachel(Adminbereich Bereich, int? Zahl, string Zeile, Kachelton Ton);
