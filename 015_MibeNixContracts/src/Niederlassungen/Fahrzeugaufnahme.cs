/*
 * Input for adding a vehicle; Modfahrzeugregeln rejects it if the cleaned Marke is empty.
 */
namespace MibeNix.Contracts.Niederlassungen;

public sealed record Fahrzeugaufnahme(int Spiel, string Marke, string Modell);
