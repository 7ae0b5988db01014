using System;
using MibeNix.Contracts.Karte;

namespace MibeNix.Contracts.Niederlassungen;

/// <summary>
/// Ein Anhaenger, der auf der Karte steht und nicht dranhaengt.
/// </summary>
public sealed record Kartenanhaenger(int Id, string Schild, string Bezeichnung,
    double X, double Z, string? Stadt, string? Firma, DateTime AbgestelltAm,
    float Richtung = 0f, float Haken = 0f, float Heck = 0f, string Aufbau = "")
{
    /// Wo der Anhaenger steht, fuer die Liste darunter. Ohne Stadt nur
    /// "unterwegs".
    public string Ort =>
        string.IsNullOrEmpty(Stadt) ? Anzeigetext.Text("unterwegs")
        : (string.IsNullOrEmpty(Firma)
            ? Stadtanzeige.Name(Stadt!)
            : Stadtanzeige.Name(Stadt!) + ", " + Firma);
}
