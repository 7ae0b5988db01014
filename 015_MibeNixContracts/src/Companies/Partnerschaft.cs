namespace MibeNix.Contracts.Companies;

// Eine offene Partneranfrage: die Spedition mit Name, Tag, Mitgliederzahl und Logo, dazu die
// Nachricht und der Zeitpunkt der Anfrage.
public sealed record Partneranfrage(
    int      Id,
    int      SpeditionId,
    string   Name,
    string   Tag,
    int      Mitglieder,
    string   Nachricht,
    DateTime Gestellt,
    string?  LogoUrl = null);

// Die eigene Lage: bestehende Partner, dazu eingehend wie ausgehend offene Anfragen.
public sealed record Partnerlage(
    IReadOnlyList<Partnerzeile> Partner,
    IReadOnlyList<Partneranfrage> Eingehend,
    IReadOnlyList<Partneranfrage> Ausgehend);
