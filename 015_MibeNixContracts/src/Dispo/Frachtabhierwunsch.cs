/*
 * A dispatch wish naming trailer, driver, start company, freight and destination.
 */
namespace MibeNix.Contracts.Dispo;

public sealed record Frachtabhierwunsch(int AnhaengerId, int FahrerId, string VonFirma, string Fracht, string NachStadt, string NachFirma);
