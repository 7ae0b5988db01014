using System;

namespace MibeNix.Fahrt;

/// <summary>
/// Ein gewählter Spielstand.
/// </summary>
public sealed record Spielstandwahl(string Profil, string Name, string Pfad, DateTime Geschrieben, string Titel = "", bool ImSpiel = false)
{
    /// <summary>
    /// Ob das hier der Schnellspeicher ist.
    /// </summary>
    public bool IstSchnellspeicher => this.Name == "quicksave";

    /// <summary>
    /// Der Anzeige-Text.
    /// </summary>
    public string Anzeige => Uebersetzung.Text(
        "{0}{1}: {2}, {3:dd.MM. HH:mm}",
        this.Profil, this.ImSpiel ? Uebersetzung.Text(" (im Spiel)") : "", this.Bezeichnung, this.Geschrieben);

    /// <summary>
    /// Wie der Stand heißt.
    /// </summary>
    private string Bezeichnung => this.Titel.Length > 0
        ? this.Titel
        : this.Name switch
        {
            "quicksave" => Uebersetzung.Text("Schnellspeicher"),
            "autosave" => Uebersetzung.Text("Autospeicher"),
            _ => Uebersetzung.Text("Stand {0}", this.Name),
        };
}
