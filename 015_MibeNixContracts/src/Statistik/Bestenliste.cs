using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Statistik;

/// <summary>Sortierarten der Bestenliste und das Sortieren danach.</summary>
public static class Bestenliste
{
    /// <summary>
    /// These texts are the stored names as well as the labels; changing one makes an already saved
    /// choice fall back to kilometres in AusName.
    /// </summary>
    public const string NachKilometern = "Kilometer";
    public const string NachGeld = "Verdienst";
    public const string NachFahrten = "Fahrten";
    public const string NachSchaden = "Wenigster Schaden";
    public const string NachName = "Name";

    /// <summary>Reihenfolge der Sortierarten im Rahmen (der Tipper zählt durch sie durch).</summary>
    public static readonly IReadOnlyList<string> Namen =
    [
        NachKilometern,
        NachGeld,
        NachFahrten,
        NachSchaden,
        NachName,
    ];

    /// <summary>Sortierart zu ihrem gemerkten Namen; unbekannte Namen ergeben Kilometer.</summary>
    public static Sortierart AusName(string? name) => name switch
    {
        NachGeld => Sortierart.Geld,
        NachFahrten => Sortierart.Fahrten,
        NachSchaden => Sortierart.Schaden,
        NachName => Sortierart.Name,
        _ => Sortierart.Kilometer,
    };

    /// <summary>Gemerkter Name der Sortierart.</summary>
    public static string Name(Sortierart art) => art switch
    {
        Sortierart.Geld => NachGeld,
        Sortierart.Fahrten => NachFahrten,
        Sortierart.Schaden => NachSchaden,
        Sortierart.Name => NachName,
        _ => NachKilometern,
    };

    /// <summary>Spielerzeilen nach der gewaehlten Sortierart (km nachrangig, Name zuletzt).</summary>
    public static IEnumerable<Spielerzeile> Sortiere(IEnumerable<Spielerzeile> zeilen, Sortierart art) => art switch
    {
        Sortierart.Geld => zeilen.OrderByDescending(z => z.Erloes).ThenByDescending(z => z.Km),
        Sortierart.Fahrten => zeilen.OrderByDescending(z => z.Fahrten).ThenByDescending(z => z.Km),
        Sortierart.Schaden => OhneFahrtenNachHinten(zeilen),
        Sortierart.Name => zeilen.OrderBy(z => z.Name, StringComparer.CurrentCultureIgnoreCase),
        _ => zeilen.OrderByDescending(z => z.Km).ThenByDescending(z => z.Erloes),
    };

    /// <summary>Firmenzeilen nach der gewaehlten Sortierart (km nachrangig, Name zuletzt).</summary>
    public static IEnumerable<Speditionszeile> Sortiere(IEnumerable<Speditionszeile> zeilen, Sortierart art) => art switch
    {
        Sortierart.Geld => zeilen.OrderByDescending(z => z.Erloes).ThenByDescending(z => z.Km),
        Sortierart.Fahrten => zeilen.OrderByDescending(z => z.Fahrten).ThenByDescending(z => z.Km),
        Sortierart.Schaden => OhneFahrtenNachHinten(zeilen),
        Sortierart.Name => zeilen.OrderBy(z => z.Name, StringComparer.CurrentCultureIgnoreCase),
        _ => zeilen.OrderByDescending(z => z.Km).ThenByDescending(z => z.Erloes),
    };

    /// <summary>
    /// Wer noch keine Fahrt beendet hat, hat keinen Schaden gemeldet — vorn rangierte
    /// er nur mit den makellosen. Fahrer ohne Fahrten stehen hinten, nach Name.
    /// </summary>
    private static IEnumerable<Spielerzeile> OhneFahrtenNachHinten(IEnumerable<Spielerzeile> zeilen)
    {
        // The input is materialised once because it is filtered twice; a lazy source would
        // otherwise be enumerated two times.
        var liste = zeilen.ToList();
        // Rows with trips come first, sorted by least damage and then by more km; rows with zero
        // trips follow by name, so a driver with no damage reported yet does not tie with flawless
        // ones.
        return liste.Where(z => z.Fahrten > 0)
            .OrderBy(z => z.Schaden)
            .ThenByDescending(z => z.Km)
            .Concat(liste.Where(z => z.Fahrten == 0)
                .OrderBy(z => z.Name, StringComparer.CurrentCultureIgnoreCase));
    }

    /// <summary>
    /// Same rule as for player rows, applied to company rows.
    /// </summary>
    private static IEnumerable<Speditionszeile> OhneFahrtenNachHinten(IEnumerable<Speditionszeile> zeilen)
    {
        // Materialised once because the rows are filtered twice.
        var liste = zeilen.ToList();
        // Rows with trips are ranked by damage, then km; rows without trips are appended by name.
        return liste.Where(z => z.Fahrten > 0)
            .OrderBy(z => z.Schaden)
            .ThenByDescending(z => z.Km)
            .Concat(liste.Where(z => z.Fahrten == 0)
                .OrderBy(z => z.Name, StringComparer.CurrentCultureIgnoreCase));
    }

    /// <summary>
    /// Platzierung des Spielers selbst samt Sortierart; ohne Platz ein leerer Text.
    /// </summary>
    public static string Meinplatz(int platz, int von, Sortierart art) =>
        platz > 0 ? Anzeigetext.Text("Platz {0} von {1} nach {2}", platz, von, Name(art)) : "";
}
