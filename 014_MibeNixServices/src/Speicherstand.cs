using System.Text.Json;

namespace MibeNix.Services;

/// <summary>
/// Ein Speicherstand im Spielerordner: Name, Pfad, Schreibzeit, die ausgelesenen Werte und ein
/// optionaler Titel.
/// </summary>
public sealed record Speicherstand(
    string Name, string Pfad, DateTime Geschrieben,
    long? Geld, long? Erfahrung,
    string Titel = "")
{
    /// <summary>Bezeichnung und Schreibzeit für die Anzeige.</summary>
    public string Anzeige => $"{Bezeichnung} · {Geschrieben:dd.MM.yyyy HH:mm}";

    /// <summary>Der Name, für die bekannten automatischen Stände ausgeschrieben.</summary>
    public string Bezeichnung => Name switch
    {
        "quicksave" => "Schnellspeicherung",
        "autosave" => "Automatische Speicherung",
        _ => Name,
    };
}
