/*
 * Holds a tax snapshot and derives display values from it, with the currency sign set by the Ats
 * flag; the longer texts are built through Anzeigetext.Text and Steuerregeln.
 */
using System;
using System.Collections.Generic;

namespace MibeNix.Contracts.Finanzen;

public sealed record Steuerstand(
    bool Ats,
    int Prozent,
    decimal Ruecklage,
    DateTime? OffenerMonat,
    DateTime? Fristende,
    bool Abgegeben,
    decimal OffeneRaten,
    DateTime Uebungsmonat,
    IReadOnlyList<Steuerbescheidzeile> Bescheide)
{
    public string Zeichen => Ats ? "$" : "€";

    /// <summary>
    /// N0 rounds to whole units with the current culture's group separators, so 1234.4 gives "1,234
    /// $" under en-US.
    /// </summary>
    public string RuecklageText => $"{Ruecklage:N0} {Zeichen}";

    public string OffeneRatenText => $"{OffeneRaten:N0} {Zeichen}";

    public bool HatOffeneRaten => OffeneRaten > 0m;

    /// <summary>
    /// False without an open month, even when nothing has been submitted.
    /// </summary>
    public bool KannAbgeben => OffenerMonat.HasValue && !Abgegeben;

    /// <summary>
    /// No open month yields Steuerregeln.Wartetext for the current UTC time; otherwise the
    /// submitted flag picks one of two texts, both passing 7 into slot {1}, and the pending text
    /// also names the month after the open one.
    /// </summary>
    public string Erklaerungstext => OffenerMonat.HasValue
        ? (Abgegeben
            ? Anzeigetext.Text(
                "Die Erklärung für {0} ist abgegeben. Der Bescheid kommt nach dem {1}.",
                Steuerregeln.Monatsname(OffenerMonat!.Value),
                7)
            : Anzeigetext.Text(
                "Erklärung für {0}, abzugeben bis zum {1}. {2}.",
                Steuerregeln.Monatsname(OffenerMonat!.Value),
                7,
                Steuerregeln.Monatswort(OffenerMonat!.Value.AddMonths(1))))
        : Steuerregeln.Wartetext(DateTime.UtcNow);

    public string Uebungstext =>
        Anzeigetext.Text(
            "Geübt wird mit den echten Zahlen aus {0}. Es wird nichts gespeichert und nichts abgebucht.",
            Steuerregeln.Monatsname(Uebungsmonat));
}
