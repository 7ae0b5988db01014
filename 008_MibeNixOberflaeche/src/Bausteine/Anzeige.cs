using Avalonia.Data.Converters;
using MibeNix.Contracts.Karte;
using MibeNix.Niederlassungen;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Die Anzeigen für Bindungen in der Oberfläche: jede setzt einen Schlüssel
/// in den Text um, den die Oberfläche zeigt.
/// </summary>
public static class Anzeige
{
    /// <summary>
    /// Die Rolle ist ein Schlüssel der Übersetzungstabelle; die Anzeige
    /// liefert seinen übersetzten Text.
    /// </summary>
    public static FuncValueConverter<string?, string> Wort { get; } =
        new(wort => Uebersetzung.Text(wort ?? ""));

    /// <summary>
    /// Die Anzeige einer Stadt: der Schlüssel bleibt der Stations-Schlüssel,
    /// gelesen wird der Ortsname.
    /// </summary>
    public static FuncValueConverter<string?, string> Stadt { get; } =
        new(stadt => Stadtanzeige.Name(stadt));

    /// <summary>
    /// Die Anzeige der Stadtwahl: die Wahl wird erst übersetzt und dann
    /// als Ortsname gelesen.
    /// </summary>
    public static FuncValueConverter<string?, string> Stadtwahl { get; } =
        new(wahl => Stadtanzeige.Name(Uebersetzung.Text(wahl ?? "")));

    /// <summary>Der Name einer Bonusart.</summary>
    public static FuncValueConverter<string?, string> Bonusart { get; } =
        new(art => ZielViewModel.Bonusname(art ?? ""));

    /// <summary>Der Anzeigename einer Marke.</summary>
    public static FuncValueConverter<string?, string> Marke { get; } =
        new(marke => NiederlassungenViewModel.Markenname(marke ?? ""));
}
