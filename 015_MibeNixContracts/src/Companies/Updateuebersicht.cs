/*
 * Builds what the update view draws below the switch: Updateuebersichtregeln.Baue groups the users
 * by version into scaled bars, picks the stuck users and packs both with the stable and beta rows
 * into an Updateuebersicht. The text properties of Updateuebersicht only format what Baue put in.
 * Version order and the stuck test both use Updateschalterregeln.Vergleiche, so they compare
 * versions number by number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Was die Oberfläche unter dem Schalter zeichnet.
/// </summary>
public sealed class Updateuebersicht
{
    public Fassungszeile? Stabil { get; init; }
    public Fassungszeile? Beta { get; init; }
    public int OpenBeta { get; init; }

    public IReadOnlyList<Fassungsanteil> Anteile { get; init; } = Array.Empty<Fassungsanteil>();
    public IReadOnlyList<Updatenutzer> Haengen { get; init; } = Array.Empty<Updatenutzer>();

    public string Stabiltext => Stabil?.Version ?? "keine";
    public string Betatext => Beta?.Version ?? "keine";

    /// <summary>
    /// Empty when no stable row is set, while Stabiltext falls back to "keine" for the same case.
    /// </summary>
    public string Stabilzeile => Stabil is null ? ""
        : "seit " + Stabil.AbgelegtOrt.ToString("dd.MM.yyyy HH:mm") + " · " + Stabil.Groessentext;

    public string Betazeile => Beta is null ? ""
        : "seit " + Beta.AbgelegtOrt.ToString("dd.MM.yyyy HH:mm") + " · " + Beta.Groessentext;

    public bool NiemandHaengt => Haengen.Count == 0;
}

/// <summary>
/// Die Rechnung dafür, vom Bildschirm getrennt, damit sie ohne Gerät prüfbar
/// ist.
/// </summary>
public static class Updateuebersichtregeln
{
    /// <summary>Breiteste Zeile, alle anderen stehen anteilig dazu.</summary>
    public const double Balkenbreite = 260;

    public static Updateuebersicht Baue(Fassungszeile? stabil, Fassungszeile? beta, int openBeta, DateTime jetzt, IEnumerable<Updatenutzer> nutzer)
    {
        var alle = nutzer.ToList();
        // The day count and the stuck list only take users seen at or after one day before jetzt;
        // the week count takes every user passed in.
        var grenze = jetzt.AddDays(-1);
        var gruppen = alle
            .GroupBy(eintrag => eintrag.Version.Length > 0 ? eintrag.Version : "unbekannt")
            .Select(gruppe => (version: gruppe.Key,
                                tag: gruppe.Count(eintrag => eintrag.Zuletzt >= grenze),
                                woche: gruppe.Count()))
            .OrderByDescending(gruppe => gruppe.version, Comparer<string>.Create(Updateschalterregeln.Vergleiche))
            .ToList();
        // The largest group gets the full bar width and the others scale to it, so groups of 10
        // and 5 users give bars of 260 and 130.
        var groesste = Math.Max(1, gruppen.Count == 0 ? 1 : gruppen.Max(gruppe => gruppe.woche));
        var haengen = alle
            .Where(eintrag => eintrag.Zuletzt >= grenze && HaengtFest(eintrag, stabil, beta))
            .OrderByDescending(eintrag => eintrag.Zuletzt)
            .ToList();

        return new Updateuebersicht
        {
            Stabil = stabil,
            Beta = beta,
            OpenBeta = openBeta,
            Anteile = gruppen.Select(gruppe => new Fassungsanteil
            {
                Version = gruppe.version,
                Tag = gruppe.tag,
                Woche = gruppe.woche,
                Balken = Balkenbreite * gruppe.woche / groesste,
                IstAktuell = gruppe.version == stabil?.Version || gruppe.version == beta?.Version
            }).ToList(),
            Haengen = haengen
        };
    }

    public static bool HaengtFest(Updatenutzer nutzer, Fassungszeile? stabil, Fassungszeile? beta)
    {
        // An open-beta user is checked against the beta only when a beta exists, otherwise against
        // stable. With no target nobody counts as stuck, and a user with an empty version always
        // does.
        string? ziel = nutzer.OpenBeta && beta is not null ? beta.Version : stabil?.Version;
        return ziel is not null && (nutzer.Version.Length == 0
            || Updateschalterregeln.Vergleiche(nutzer.Version, ziel) < 0);
    }
}
