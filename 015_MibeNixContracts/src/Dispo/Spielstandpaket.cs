namespace MibeNix.Contracts.Dispo;

/// <summary>Fahrten eines Spielstands und die Zahl der übersprungenen Fahrten.</summary>
public sealed record Spielstandpaket(Spielstandauftrag[] Fahrten, Int32 Uebersprungen);

/// <summary>Ergebnis der Spielstand-Lesung.</summary>
public sealed record Spielstandergebnis(Boolean Erfolg, String Text, String Klartext = "");
