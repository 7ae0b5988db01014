namespace MibeNix.Contracts.Jobs;

using System;
using MibeNix.Contracts.Telemetrie;

/// <summary>
/// Die Meldung eines Spielereignisses, wie sie an die Anlage geht. Aus einem Ereignis des Spiels wird sie mit <see cref="Aus(Spielereignis, bool)"/> gebaut.
/// </summary>
public sealed record Fahrtereignismeldung(
    int Spiel,
    int Art,
    float Betrag,
    float Wert,
    uint Ganz1,
    uint Ganz2,
    double WeltX,
    double WeltZ,
    uint Spielminuten,
    string Text1,
    string Text2,
    uint Folge,
    string Aufbau = "",
    string? Meldungskennung = null,
    DateTime? Entstanden = null)
{
    /// <summary>
    /// Die Meldung zu einem Spielereignis; <paramref name="ats"/> wählt das Spiel (1) statt 0.
    /// </summary>
    public static Fahrtereignismeldung Aus(Spielereignis ereignis, bool ats) =>
        new(
            ats ? 1 : 0,
            (int)ereignis.Art,
            ereignis.Betrag,
            ereignis.Wert,
            ereignis.Ganz1,
            ereignis.Ganz2,
            ereignis.WeltX,
            ereignis.WeltZ,
            ereignis.Spielminuten,
            ereignis.Text1,
            ereignis.Text2,
            ereignis.Folge);
}
