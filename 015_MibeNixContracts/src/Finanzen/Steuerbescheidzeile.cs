/*
 * Holds one month's tax assessment figures and flags as an immutable record and turns them into
 * display strings. Each amount is shown with N0 plus a currency symbol chosen from Ats. Every
 * user-facing sentence is built through Anzeigetext.Text. The month name, the verdict, the match
 * check and the payment sentence come from Steuerregeln, so the record only picks which helper to
 * call and in which order its flags are checked. The computed properties have no backing fields,
 * so record equality compares only the seventeen stored values.
 */
using System;

namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Eine Zeile des Steuerbescheids, aber schon in schöner Schreibweise.
/// </summary>
public sealed record Steuerbescheidzeile
{
    /// <summary>
    /// Assigns all seventeen properties in one tuple assignment. The parameter names equal the
    /// property names, so the this. prefix on the left side is what stops each value from being
    /// assigned to itself.
    /// </summary>
    public Steuerbescheidzeile(int Id, DateTime Monat,
        bool Ats, decimal Umsatz, decimal Ausgaben,
        decimal ZuVersteuern, decimal EchteSteuer, decimal? AngegebeneSteuer,
        decimal Strafe, decimal ZuZahlen,
        decimal AusRuecklage, decimal AusKasse, decimal InRaten,
        bool Probemonat, bool Geschaetzt, bool Hinterzogen, bool Uebung)
        => (this.Id, this.Monat, this.Ats, this.Umsatz, this.Ausgaben,
            this.ZuVersteuern, this.EchteSteuer, this.AngegebeneSteuer,
            this.Strafe, this.ZuZahlen,
            this.AusRuecklage, this.AusKasse, this.InRaten,
            this.Probemonat, this.Geschaetzt, this.Hinterzogen, this.Uebung)
        = (Id, Monat, Ats, Umsatz, Ausgaben,
           ZuVersteuern, EchteSteuer, AngegebeneSteuer,
           Strafe, ZuZahlen,
           AusRuecklage, AusKasse, InRaten,
           Probemonat, Geschaetzt, Hinterzogen, Uebung);

    public int Id { get; init; }
    public DateTime Monat { get; init; }

    /// <summary>
    /// Gibt an, ob in Dollar statt in Euro gerechnet wird.
    /// </summary>
    public bool Ats { get; init; }

    public decimal Umsatz { get; init; }
    public decimal Ausgaben { get; init; }
    public decimal ZuVersteuern { get; init; }

    /// <summary>
    /// Die Steuer, die echt fällig ist.
    /// </summary>
    public decimal EchteSteuer { get; init; }

    /// <summary>
    /// Die Steuer, die der Handelnde angegeben hat. Fehlt sie, hat er sie nicht angegeben.
    /// </summary>
    public decimal? AngegebeneSteuer { get; init; }

    public decimal Strafe { get; init; }
    public decimal ZuZahlen { get; init; }
    public decimal AusRuecklage { get; init; }
    public decimal AusKasse { get; init; }
    public decimal InRaten { get; init; }

    /// <summary>
    /// In einem Probemonat wird nichts abgebucht.
    /// </summary>
    public bool Probemonat { get; init; }

    /// <summary>
    /// Der Handelnde hat den Umsatz nur geschätzt.
    /// </summary>
    public bool Geschaetzt { get; init; }

    public bool Hinterzogen { get; init; }

    /// <summary>
    /// Die Steuererklärung war nur eine Übung.
    /// </summary>
    public bool Uebung { get; init; }

    /// <summary>
    /// Ats true gives "$" and false gives "€". Every *Text amount below appends this symbol, and
    /// Zahlungstext passes it on to Steuerregeln.
    /// </summary>
    public string Zeichen => Ats ? "$" : "€";

    /// <summary>
    /// Fertig übersetzter Monatsname, für die Pwa.
    /// </summary>
    public string Monatstext => Steuerregeln.Monatsname(Monat);

    /// <summary>
    /// Uebung only selects the format string with the exercise suffix. Both variants take
    /// Monatstext as their single argument.
    /// </summary>
    public string Titel => Uebung
        ? Anzeigetext.Text("Steuerbescheid für {0} (Übung)", Monatstext)
        : Anzeigetext.Text("Steuerbescheid für {0}", Monatstext);

    /// <summary>
    /// N0 drops the decimals and uses the current culture's group separator. For example, Umsatz
    /// 12345.6 with Ats false reads "12,346 €" under an English culture.
    /// </summary>
    public string UmsatzText => $"{Umsatz:N0} {Zeichen}";
    public string AusgabenText => $"{Ausgaben:N0} {Zeichen}";
    public string ZuVersteuernText => $"{ZuVersteuern:N0} {Zeichen}";
    public string SteuerText => $"{EchteSteuer:N0} {Zeichen}";

    /// <summary>
    /// A null AngegebeneSteuer produces the fixed "nicht abgegeben" text instead of an amount, so
    /// an undeclared tax never shows as 0.
    /// </summary>
    public string AngegebenText => AngegebeneSteuer is { } angegeben
        ? $"{angegeben:N0} {Zeichen}"
        : Anzeigetext.Text("nicht abgegeben");

    public string StrafeText => $"{Strafe:N0} {Zeichen}";
    public string ZuZahlenText => $"{ZuZahlen:N0} {Zeichen}";

    /// <summary>
    /// Only a strictly positive Strafe counts, so zero or a negative value gives false.
    /// </summary>
    public bool HatStrafe => Strafe > 0;

    /// <summary>
    /// Urteil receives Hinterzogen, but Stimmt below does not. Hinterzogen alone can therefore
    /// change the verdict text but not Stimmt or WeichtAb.
    /// </summary>
    public string Urteil => Steuerregeln.Urteil(Geschaetzt, Hinterzogen, AngegebeneSteuer, EchteSteuer);

    public bool Stimmt => Steuerregeln.Stimmt(Geschaetzt, AngegebeneSteuer, EchteSteuer);

    public bool WeichtAb => !Stimmt;

    /// <summary>
    /// Uebung is checked before Probemonat, so a row with both flags shows the exercise text. The
    /// three payment amounts reach Steuerregeln only when neither flag is set.
    /// </summary>
    public string Zahlungstext
        => Uebung ? Anzeigetext.Text("Übung, es wird nichts abgebucht.")
         : Probemonat ? Anzeigetext.Text("Probemonat, es wird nichts abgebucht.")
         : Steuerregeln.Zahlungstext(AusRuecklage, AusKasse, InRaten, Zeichen);

    /// <summary>
    /// Written by hand because the record has no positional parameter list. The out parameters
    /// follow the constructor's order, so positional deconstruction lines up with construction.
    /// </summary>
    public void Deconstruct(out int Id, out DateTime Monat,
        out bool Ats, out decimal Umsatz, out decimal Ausgaben,
        out decimal ZuVersteuern, out decimal EchteSteuer, out decimal? AngegebeneSteuer,
        out decimal Strafe, out decimal ZuZahlen,
        out decimal AusRuecklage, out decimal AusKasse, out decimal InRaten,
        out bool Probemonat, out bool Geschaetzt, out bool Hinterzogen, out bool Uebung)
        => (Id, Monat, Ats, Umsatz, Ausgaben,
            ZuVersteuern, EchteSteuer, AngegebeneSteuer,
            Strafe, ZuZahlen,
            AusRuecklage, AusKasse, InRaten,
            Probemonat, Geschaetzt, Hinterzogen, Uebung)
        = (this.Id, this.Monat, this.Ats, this.Umsatz, this.Ausgaben,
           this.ZuVersteuern, this.EchteSteuer, this.AngegebeneSteuer,
           this.Strafe, this.ZuZahlen,
           this.AusRuecklage, this.AusKasse, this.InRaten,
           this.Probemonat, this.Geschaetzt, this.Hinterzogen, this.Uebung);
}
