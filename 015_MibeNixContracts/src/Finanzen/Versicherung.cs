using System;
using System.Collections.Generic;

namespace MibeNix.Contracts.Finanzen;

/// <summary>Eine Versicherungsart mit ihrem Tarif und dem Schutzgrad des Spielers.</summary>
/// <param name="Art">Die Versicherungsart.</param>
/// <param name="Titel">Der sprechende Bereich, etwa „Haftpflicht".</param>
/// <param name="Erklaerung">Wofür die Versicherung ist.</param>
/// <param name="Aktuell">Der gemeldete Schutzgrad des angemeldeten Spielers.</param>
/// <param name="Faktortext">Der Schutzgrad als Satzteil, etwa „ohne Schutz" oder „auf 75 Prozent".</param>
/// <param name="Tarife">Jede Stufe des Tarifs.</param>
public sealed record Versicherungsbereichszeile(
    Versicherungsart Art,
    string Titel,
    string Erklaerung,
    Versicherungsstufe Aktuell,
    string Faktortext,
    IReadOnlyList<Tarifzeile> Tarife)
{
    /// <summary>Ob der angemeldete Spieler bei dieser Versicherung überhaupt Schutz genießt.</summary>
    public bool Versichert => Aktuell is not Versicherungsstufe.Ohne;
}

/// <summary>Ein gemeldeter Schaden mit allem, was die Akte dazu sagt.</summary>
/// <param name="Art">Bereich.</param>
/// <param name="Bezug">Liefertag, auf den die Meldung geht.</param>
/// <param name="Text">Der Zeilentext der Akte.</param>
/// <param name="Zeitpunkt">Wann der Schaden eingetragen wurde.</param>
/// <param name="SchadenCents">Höhe des Schadens; negativ, wenn es eine Gegenforderung ist.</param>
/// <param name="ErstattungCents">Was davon erstattet wird.</param>
/// <param name="Grund">Leer, wenn sich die Erstattung beantragen lässt; sonst der Grund, etwa
/// „ohne Police".</param>
/// <param name="Ats">Ob die Schilder in das neutrale Zweitgeld umgerechnet werden.</param>
public sealed record Schadenfall(
    Versicherungsart Art,
    string Bezug,
    string Text,
    DateTime Zeitpunkt,
    long SchadenCents,
    long ErstattungCents,
    string Grund,
    bool Ats)
{
    /// <summary>Ob sich die Erstattung dieser Meldung beantragen lässt.</summary>
    public bool Beantragbar => ErstattungCents > 0 && Grund.Length == 0;

    /// <summary>Die Schadenhöhe als einzeiliger Betragstext.</summary>
    public string Schadentext => Steuerregeln.Betragstext(SchadenCents, Ats);

    /// <summary>Die Erstattung als Satzteil; bei Ausschluss der Grund.</summary>
    public string Erstattungstext => Beantragbar
        ? Anzeigetext.Text("Erstattung {0}", Steuerregeln.Betragstext(ErstattungCents, Ats))
        : Grund;
}

/// <summary>Eine gestellte Erstattungsanforderung mit ihrem Auszahlungstermin.</summary>
/// <param name="Id">Kennung der Anforderung.</param>
/// <param name="Art">Bereich.</param>
/// <param name="Text">Der Schadenstext, aus dem sie entstanden ist.</param>
/// <param name="ErstattungCents">Summe der Erstattung.</param>
/// <param name="Status">Wo die Anforderung gerade ist.</param>
/// <param name="AuszahlungAm">Der Auszahlungstermin in UTC.</param>
/// <param name="Ats">Ob die Schilder neutral umgerechnet werden.</param>
public sealed record Versicherungsantrag(
    int Id,
    Versicherungsart Art,
    string Text,
    long ErstattungCents,
    Antragsstatus Status,
    DateTime AuszahlungAm,
    bool Ats)
{
    /// <summary>Die Erstattung als einzeiliger Betragstext.</summary>
    public string Erstattungstext => Steuerregeln.Betragstext(ErstattungCents, Ats);

    /// <summary>Die Auszahlung als Satzteil, in der Ortszeit.</summary>
    public string Statustext => Status is Antragsstatus.Ausgezahlt
        ? Anzeigetext.Text("ausgezahlt")
        : Anzeigetext.Text("wird am {0:dd.MM. HH:mm} ausgezahlt",
                           DateTime.SpecifyKind(AuszahlungAm, DateTimeKind.Utc).ToLocalTime());
}

/// <summary>Der ebenen-übergreifende Stand der Versicherungen des Spielers.</summary>
/// <param name="Bereiche">Je Versicherungsart eine Zeile.</param>
/// <param name="Schaeden">Die gemeldeten Schäden dieses Monats.</param>
/// <param name="Antraege">Die gestellten Erstattungsanforderungen.</param>
/// <param name="Schadenanzahl">Wie viele Schäden dieser Monat gemeldet hat.</param>
/// <param name="Beantragbar">Wie viele davon die Habe beantragen kann.</param>
/// <param name="ErstattbarCents">Die Summe der beantragbaren Erstattungen.</param>
/// <param name="Ats">Ob die Schilder neutral umgerechnet werden.</param>
public sealed record Versicherungsstand(
    IReadOnlyList<Versicherungsbereichszeile> Bereiche,
    IReadOnlyList<Schadenfall> Schaeden,
    IReadOnlyList<Versicherungsantrag> Antraege,
    int Schadenanzahl = 0,
    int Beantragbar = 0,
    long ErstattbarCents = 0,
    bool Ats = false)
{
    /// <summary>Ob die Habe alle beantragbaren Erstattungen auf einmal stellen kann.</summary>
    public bool KannAlleBeantragen => Beantragbar > 0;

    /// <summary>Die übersichtliche Zeile über die Schäden des Monats.</summary>
    public string Zusammenfassung => Schadenanzahl != 0
        ? Anzeigetext.Text(
            "Diesen Monat: {0} {1}, davon {2} versichert, zusammen {3} Erstattung. Melden geht bis Monatsende.",
            Schadenanzahl,
            Schadenanzahl == 1 ? Anzeigetext.Text("Schaden") : Anzeigetext.Text("Schäden"),
            Beantragbar,
            Steuerregeln.Betragstext(ErstattbarCents, Ats))
        : Anzeigetext.Text("Diesen Monat gibt es noch keine Schäden zu melden.");
}
