/*
 * Short bot summary for one account that turns points, status and counts of devices and accounts
 * into a title and one line.
 */
using System.Collections.Generic;
using System.Linq;
namespace MibeNix.Contracts.Companies;

public sealed class Botzusammenfassung
{
    public int Punkte { get; init; }
    public Botstand Stand { get; init; }
    public int Geraete { get; init; }
    public int Konten { get; init; }

    /// <summary>
    /// A reviewed or confirmed status decides the title. Otherwise 30 points or more reads as
    /// suspicion, so 29 gives "Kein Bot-Verdacht".
    /// </summary>
    public string Titel => Stand switch
    {
        Botstand.InOrdnung => "Bot-Verdacht geprüft",
        Botstand.Bestaetigt => "Bot bestätigt",
        _ => Punkte >= 30 ? "Bot-Verdacht" : "Kein Bot-Verdacht",
    };

    public string Zeile
    {
        get
        {
            var geraete = Geraete == 1 ? "1 Gerät" : Geraete + " Geräte";
            var zeile = $"{Punkte} Punkte, {Botregeln.Stufe(Punkte)}, {geraete}, {Konten} Konten";
            // Reasons are appended after a period only when there are any.
            if (Gruende.Count == 0)
            { return zeile; }
            return zeile + ". " + string.Join(", ", Gruende);
        }
    }

    public IReadOnlyList<string> Gruende { get; init; } = [];
}
