/*
 * Contracts for vehicle and hint pop-ups, and a string-backed map choice.
 */
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Services;

public interface IFahrzeugeinblendung
{
    void Hinweis(string titel, string text);
    void Fahrzeugmeldung(string titel, string text);
    void FahrzeugmeldungWeg();
}

public interface IKartenwahlablage
{
    string Kartenwahl { get; set; }
}
