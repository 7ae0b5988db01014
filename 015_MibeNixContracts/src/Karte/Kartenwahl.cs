using System;
using System.Collections.Generic;
using System.Linq;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Contracts.Karte;

/// <summary>Die Kartenwahl eines Jobs: ob ProMods genutzt wird und welche Erweiterungen je Ordner abgeschaltet sind (Einträge „ordner:erweiterung").</summary>
public sealed record Kartenwahl(bool ProMods, IReadOnlySet<string> Aus)
{
    public const string Ets2Standard = "ets2-standard";
    public const string Ets2ProMods = "ets2";
    public const string Ats = "ats";
    private const string ProModsMerker = "promods";

    /// <summary>Der Kartenordner für das Spiel.</summary>
    public string Ordner(SpielArt spiel) => spiel == SpielArt.Ats ? Ats : ProMods ? Ets2ProMods : Ets2Standard;

    /// <summary>Die in einem Ordner abgeschalteten Erweiterungen, ohne das Ordnerpräfix.</summary>
    public IReadOnlySet<string> AusIn(string ordner) =>
        Aus.Where(eintrag => eintrag.StartsWith(ordner + ":", StringComparison.Ordinal)).Select(eintrag => eintrag[(ordner.Length + 1)..]).ToHashSet();

    /// <summary>Schaltet eine Erweiterung in einem Ordner an oder ab.</summary>
    public Kartenwahl Schalte(string ordner, string erweiterung, bool an)
    {
        // Works on a copy, so this record's set is never changed.
        HashSet<string> aus = Aus.ToHashSet();
        string eintrag = ordner + ":" + erweiterung;
        if (an)
            aus.Remove(eintrag);
        else
            aus.Add(eintrag);
        // Returns a new record. The ProMods setting is carried over.
        return this with { Aus = aus };
    }

    /// <summary>Die Wahl als Text, wie sie am Job steht.</summary>
    public string Schreib() => string.Join(";",
        (ProMods ? new[] { ProModsMerker } : [])
        .Concat(Aus.Order(StringComparer.Ordinal)));

    public static Kartenwahl Lies(string text)
    {
        // A null text is read as empty. Empty parts and surrounding spaces are dropped.
        string[] teile = (text ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // The marker has no colon, so it never ends up in Aus. Entries need a colon after the
        // first character and at most 60 characters. Anything else is silently discarded.
        return new Kartenwahl(teile.Contains(ProModsMerker),
            teile.Where(teil => teil.IndexOf(':') > 0 && teil.Length <= 60).ToHashSet());
    }

    /// <summary>
    /// The starting choice: no ProMods and nothing switched off.
    /// </summary>
    public static Kartenwahl Anfang { get; } = new(false, new HashSet<string>());
}
