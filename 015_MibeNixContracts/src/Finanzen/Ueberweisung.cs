namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Eine Überweisung von einem Konto an eine IBAN.
/// </summary>
public sealed record Ueberweisung(
    Kontoart Quelle,
    string   Spiel,
    string   ZielIban,
    decimal  Betrag,
    string   Zweck);

/// <summary>Ergebnis der Vorprüfung einer IBAN: Empfänger gefunden oder nicht, samt Kontoart.</summary>
public sealed record Ueberweisungspruefung(bool Gefunden, string Name = "", string Art = "", string? Spiel = null, bool IstEigenes = false, string Hinweis = "");
