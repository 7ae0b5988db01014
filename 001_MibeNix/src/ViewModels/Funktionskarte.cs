/*
 * Presents one Funktionszeile as a selectable card: every property except Gewaehlt reads through
 * to the wrapped row, so the card mirrors the row's state. Gewaehlt is the card's only own state
 * and raises change notifications.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

public sealed partial class Funktionskarte : ObservableObject
{
    public Funktionskarte(Funktionszeile zeile) { Zeile = zeile; }

    public Funktionszeile Zeile { get; }
    public string Schluessel
        => Zeile.Schluessel;
    public string Name
        => Zeile.Name;
    public Funktionsstufe Stufe
        => Zeile.Stufe;
    public string Stufenname
        => Funktionsregeln.Stufenname(Stufe);

    /// <summary>
    /// At most one chip flag is true, because all three compare the same Stufe.
    /// </summary>
    public bool ChipRot => Stufe == Funktionsstufe.Rot;
    public bool ChipGelb => Stufe == Funktionsstufe.Gelb;
    public bool ChipGruen => Stufe == Funktionsstufe.Gruen;

    /// <summary>
    /// PlanAm is treated as UTC before conversion, so 14:30 shows as 16:30 under UTC+2. The text
    /// stays empty unless both the target and the time are set.
    /// </summary>
    public string Plantext
        => Zeile.PlanZiel is { } ziel && Zeile.PlanAm is { } am
              ? $"{Funktionsregeln.Stufenname(ziel)} am {DateTime.SpecifyKind(am, DateTimeKind.Utc).ToLocalTime():dd.MM. HH:mm}"
              : "";

    /// <summary>Ziel und Zeit eines Plans sind gesetzt.</summary>
    public bool HatPlan => Zeile.PlanZiel is not null && Zeile.PlanAm is not null;

    /// <summary>
    /// The prefix is added only when HatPlan is true, so cards without a plan show nothing.
    /// </summary>
    public string Planzeile
        => HatPlan
              ? "geplant: " + Plantext
              : "";

    public string Beschreibung => Zeile.Beschreibung;

    public bool HatBeschreibung
        => Beschreibung.Length > 0;

    public string Schluesselzeile
        => "Schlüssel " + Schluessel;

    /// <summary>
    /// Auswahl-Häkchen der Karte.
    /// </summary>
    [ObservableProperty] public partial bool Gewaehlt { get; set; }
}
