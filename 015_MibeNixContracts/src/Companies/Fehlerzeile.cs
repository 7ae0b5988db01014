using System.Diagnostics.CodeAnalysis;
using MibeNix.Contracts.Companies;

namespace MibeNix.Contracts.Companies;

/// <summary>Ein Fehlereintrag. Das Programm meldet, der Spieler meldet, der Admin liest.</summary>
public sealed class Fehlerzeile
{
    public int Id { get; init; }
    public int UserId { get; init; }
    public string Wer { get; init; } = "";
    public string Fassung { get; init; } = "";

    /// <summary>Wo der Fehler auftrat, zum Beispiel „Logbuch" oder „Scs.Financing"</summary>
    public string Bereich { get; init; } = "";

    /// <summary>Was der Spieler gerade tat, zum Beispiel „Kilometer erfassen"</summary>
    public string Aktion { get; init; } = "";

    /// <summary>dotnet, app oder admin</summary>
    public string Art { get; init; } = "";

    public string Meldung { get; init; } = "";
    public string Spiel { get; init; } = "";
    public int? AuftragId { get; init; }
    public DateTime Zeitpunkt { get; init; }
    public int Zustand { get; init; }
    public string Notiz { get; init; } = "";

    /// <summary>Wie oft derselbe Nutzer diesen Fehler in Bereich, Aktion und Meldung hatte, dazu die Ids, die sich gemeinsam erledigen lassen.</summary>
    public int Anzahl { get; init; } = 1;
    public IReadOnlyList<int> Ids { get; init; } = [];

    /// <summary>
    /// Bundled rows offer to settle every id at once.
    /// </summary>
    public string Gefixttext => Anzahl <= 1 ? "Gefixt" : "Alle erledigen";

    public string Ueberschrift
    {
        get
        {
            // Aktion appears only together with Bereich; without Bereich the heading falls back
            // even if Aktion is set.
            var basis = Bereich.Length > 0 && Aktion.Length > 0 ? $"{Bereich} · {Aktion}" : Bereich.Length > 0 ? Bereich : "Ohne Angabe";
            return Anzahl <= 1 ? basis : $"{basis} · {Anzahl}×";
        }
    }

    /// <summary>
    /// Zeitpunkt is treated as UTC whatever its Kind, then shown in local time.
    /// </summary>
    public DateTime Ortszeit => DateTime.SpecifyKind(Zeitpunkt, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// Any state other than 1 is named open, although IstOffen only holds for 0.
    /// </summary>
    public string Zustandsname => Zustand == 1 ? "In Arbeit" : "Offen";
    public bool IstOffen => Zustand == 0;
    public bool IstInArbeit => Zustand == 1;

    public string Untertitel
    {
        get
        {
            // The job number appears only when one is set.
            var auftrag = AuftragId is { } a ? $" · Auftrag {a}" : "";
            var fassung = Fassung.Length > 0 ? $" · Fassung {Fassung}" : "";
            return $"{Wer}{fassung}{auftrag} · {Zustandsname}";
        }
    }
}
