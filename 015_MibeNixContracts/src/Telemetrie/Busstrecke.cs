#nullable enable

using System;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Ein Streckenabschnitt zwischen zwei Haltestellen aus Sicht der Telemetrie,
/// mit geplanten und tatsächlichen Zeiten sowie Ein- und Aussteigern.
/// </summary>
public sealed record Busstrecke(
    string VonKennung, string Von,
    string NachKennung, string Nach,
    uint AbfahrtGeplant, uint AbfahrtIst,
    uint AnkunftGeplant, uint AnkunftIst,
    int Einsteiger, int Aussteiger)
{
    /// <summary>AnkunftIst 0 = noch nicht angekommen.</summary>
    public bool Angekommen => AnkunftIst > 0;

    /// <summary>Ankunftsverspätung, nie negativ; 0 solange nicht angekommen.</summary>
    public int VerspaetungMinuten =>
        Angekommen ? Math.Max(0, (int)AnkunftIst - (int)AnkunftGeplant) : 0;
}
