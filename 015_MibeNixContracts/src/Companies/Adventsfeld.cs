namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Feld des Adventskalender-Weges, beschrieben über seine linke obere Ecke
/// (siehe <see cref="Adventsstrasse.Feld"/>).
/// </summary>
public sealed record Adventsfeld(int Tag, double Links, double Oben, double Groesse, double Pfosten);
