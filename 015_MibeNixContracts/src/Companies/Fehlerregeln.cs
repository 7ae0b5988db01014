using System.Diagnostics.CodeAnalysis;
using MibeNix.Contracts.Companies;

namespace MibeNix.Contracts.Companies;

/// <summary>Wer den Fehlerbericht sehen darf und wie gleiche Fehler gebuendelt werden.</summary>
public static class Fehlerregeln
{
    /// <summary>
    /// Upper limit used for the error list.
    /// </summary>
    public const int Hoechstzahl = 60;

    /// <summary>Wie viele Gruppen die Haeufigkeitszaehlung nimmt.</summary>
    public const int HoechsteGruppen = 10;

    /// <summary>
    /// Upper limit used for settled entries.
    /// </summary>
    public const int HoechstensGefixt = 500;

    /// <summary>
    /// Every role except player may see the report.
    /// </summary>
    public static bool DarfSehen(Systemrolle rolle) => rolle != Systemrolle.Spieler;

    /// <summary>Gleiche Fehler zu einer Zeile mit Anzahl, gruppiert nach Nutzer, Bereich, Aktion und Meldung.
    /// Die Ids bleiben, damit der Admin nicht nur die neueste Zeile erledigen muss sondern alle.</summary>
    public static IReadOnlyList<Fehlerzeile> Buendle(IEnumerable<Fehlerzeile> zeilen)
        => zeilen
            .GroupBy(zeile => (zeile.UserId, zeile.Bereich, zeile.Aktion, zeile.Meldung))
            .Select(gruppe =>
            {
                // The newest entry represents the group; on equal times the higher id wins, so the
                // choice is stable.
                var erste = gruppe.OrderByDescending(zeile => zeile.Zeitpunkt).ThenByDescending(zeile => zeile.Id).First();
                return new Fehlerzeile
                {
                    Id = erste.Id,
                    UserId = erste.UserId,
                    Wer = erste.Wer,
                    Fassung = erste.Fassung,
                    Bereich = erste.Bereich,
                    Aktion = erste.Aktion,
                    Art = erste.Art,
                    Meldung = erste.Meldung,
                    Spiel = erste.Spiel,
                    AuftragId = erste.AuftragId,
                    Zeitpunkt = erste.Zeitpunkt,

                    // Der hoechste Zustand der Gruppe gilt fuer die ganze Karte
                    Zustand = gruppe.Max(zeile => zeile.Zustand),
                    Notiz = erste.Notiz,
                    Anzahl = gruppe.Count(),
                    Ids = gruppe.Select(zeile => zeile.Id).ToList()
                };
            })
            .OrderByDescending(zeile => zeile.Zeitpunkt)
            .ToList();
}
