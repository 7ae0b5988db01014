/*
 * View-model state for a feature-stage panel. Uebernimm loads rows and a Funktionslage, rebuilds
 * the cards and keeps or picks a selection. Aktualisiere then marks the selected card and raises
 * change notices for every selection-derived property. Selection is either a card key in Wahl or
 * the HandyWahl marker for the phone-app panel. Leiter and Planziele are rebuilt on each read, so
 * the view sees new values only through those notices. Frage builds a confirmation for the chosen
 * card, and PlanzeitpunktUtc validates a scheduled time for it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace MibeNix.ViewModels;

public sealed partial class Funktionenteil : ObservableObject
{
    /// <summary>
    /// Value of Wahl that selects the phone-app panel instead of a card; Uebernimm keeps it even
    /// when no card matches.
    /// </summary>
    public const string HandyWahl = "_handy";

    [ObservableProperty] private string _wahl = "";

    [ObservableProperty] private Funktionsplanziel? _planziel;

    /// <summary>
    /// Defaults to tomorrow at 00:00 (see PlanUhrzeit), so an untouched form yields a moment that
    /// passes the future check in PlanzeitpunktUtc.
    /// </summary>
    [ObservableProperty] private DateTime? _planDatum = DateTime.Today.AddDays(1);

    [ObservableProperty] private string _planUhrzeit = "00:00";

    [NotifyPropertyChangedFor(nameof(ZeigeRueckfrage))]
    [ObservableProperty] private Funktionsrueckfrage? _rueckfrage;

    [NotifyPropertyChangedFor(nameof(Handyname))]
    [NotifyPropertyChangedFor(nameof(Handysatz))]
    [NotifyPropertyChangedFor(nameof(HandyAusgewaehlt))]
    [NotifyPropertyChangedFor(nameof(HandyOpenBeta))]
    [NotifyPropertyChangedFor(nameof(HandyAlle))]
    [ObservableProperty] private Handystufe _handystufe;

    public ObservableCollection<Funktionskarte> Karten { get; } = [];
    public ObservableCollection<Funktionsverlaufzeile> Verlauf { get; } = [];
    /// <summary>
    /// Starts with no fixed entries, so Festzeile is empty and HatFeste false until Uebernimm
    /// supplies a real Lage.
    /// </summary>
    public Funktionslage Lage { get; private set; } = new Funktionslage(0, 0, Array.Empty<string>());

    public string Festzeile
    {
        get
        {
            if (Lage.Feste.Length == 0) return "";
            return "Immer an: " + string.Join(", ", Lage.Feste) + ".";
        }
    }

    public bool HatFeste => Lage.Feste.Length != 0;

    public bool KeinVerlauf => Verlauf.Count == 0;

    public bool KeineFunktionen => Karten.Count == 0;

    public bool IstHandy => Wahl == HandyWahl;
    public bool IstFunktion => Gewaehlte is not null;

    /// <summary>
    /// Null when Wahl is HandyWahl or names no card; if keys repeat, the first matching card wins.
    /// </summary>
    public Funktionskarte? Gewaehlte => Karten.FirstOrDefault(karte => karte.Schluessel == Wahl);

    public IReadOnlyList<Funktionsstufenfeld> Leiter
    {
        get
        {
            var karte = Gewaehlte;
            if (karte is null) return Array.Empty<Funktionsstufenfeld>();
            var feld = new List<Funktionsstufenfeld>();
            // Distinct drops enum names that share a value, so each stage appears once; each entry
            // carries the Funktionsregeln.Sehen result for Lage.Alle and Lage.Beta and whether it
            // is the card's current stage.
            feld.AddRange(Enum.GetValues<Funktionsstufe>().Distinct().Select(stufe =>
                new Funktionsstufenfeld(stufe, Funktionsregeln.Sehen(stufe, Lage.Alle, Lage.Beta), stufe == karte.Stufe)));
            return feld;
        }
    }

    public IReadOnlyList<Funktionsplanziel> Planziele
    {
        get
        {
            var karte = Gewaehlte;
            if (karte is null) return Array.Empty<Funktionsplanziel>();
            var ziele = new List<Funktionsplanziel>();
            // Offers every stage except the card's current one, so a plan always targets a change.
            ziele.AddRange(Enum.GetValues<Funktionsstufe>().Distinct().Where(stufe => stufe != karte.Stufe)
                .Select(stufe => new Funktionsplanziel(stufe)));
            return ziele;
        }
    }

    public bool HatPlan => Gewaehlte?.HatPlan == true;
    public bool OhnePlan => Gewaehlte?.HatPlan == false;
    public bool ZeigeRueckfrage => Rueckfrage is not null;

    public string Handyname => Handykurzname(Handystufe);

    public string Handysatz => Handystufe switch
    {
        Handystufe.OpenBeta => "Alle in der Open Beta, dazu das Team und die Konten unten.",
        Handystufe.Alle => "Jeder darf die Handy-App nutzen.",
        _ => "Nur das Team und die Konten unten.",
    };

    public bool HandyAusgewaehlt => Handystufe == Handystufe.Ausgewaehlt;
    public bool HandyOpenBeta => Handystufe == Handystufe.OpenBeta;
    public bool HandyAlle => Handystufe == Handystufe.Alle;

    public static string Handykurzname(Handystufe stufe) => stufe switch
    {
        Handystufe.OpenBeta => "Open Beta",
        Handystufe.Alle => "Alle",
        _ => "Ausgewählte Konten",
    };

    public void Uebernimm(IEnumerable<Funktionszeile> zeilen, Funktionslage lage)
    {
        Lage = lage;
        Karten.Clear();
        foreach (var zeile in zeilen) Karten.Add(new Funktionskarte(zeile));

        // Keeps the old selection if it is HandyWahl or still a card key; otherwise takes the
        // first card, or HandyWahl when there are no cards. Example: Wahl "x" with cards a and b
        // becomes "a".
        var wahl = Wahl == HandyWahl || Karten.Any(karte => karte.Schluessel == Wahl)
            ? Wahl
            : Karten.FirstOrDefault()?.Schluessel ?? HandyWahl;

        OnPropertyChanged(nameof(Festzeile));
        OnPropertyChanged(nameof(HatFeste));
        OnPropertyChanged(nameof(KeineFunktionen));
        // Assigning an unchanged Wahl raises no change callback, so Aktualisiere is called
        // directly to refresh the rebuilt cards.
        if (wahl == Wahl) Aktualisiere(); else Wahl = wahl;
    }

    public void ZeigeVerlauf(IEnumerable<Funktionsverlaufzeile> zeilen)
    {
        Verlauf.Clear();
        foreach (var zeile in zeilen) Verlauf.Add(zeile);
        OnPropertyChanged(nameof(KeinVerlauf));
    }

    public Funktionsrueckfrage? Frage(Funktionsstufe ziel)
    {
        var karte = Gewaehlte;
        // No question when nothing is selected or the target equals the current stage.
        if (karte is null || karte.Stufe == ziel) return null;
        return new Funktionsrueckfrage(karte, ziel,
            Funktionsregeln.Folgetext(karte.Name, karte.Stufe, ziel, Lage.Alle, Lage.Beta));
    }

    public DateTime? PlanzeitpunktUtc(out string fehler)
    {
        fehler = "";
        if (PlanDatum is not { } tag) { fehler = "Wann fehlt."; return null; }
        // Accepts forms like "9:30" or "09:30" in invariant culture; anything else, or a span of a
        // full day or more, is rejected with the format hint.
        if (!TimeSpan.TryParseExact(PlanUhrzeit.Trim(), ["h\\:mm", @"hh\:mm"], CultureInfo.InvariantCulture, out var uhrzeit)
            || uhrzeit >= TimeSpan.FromDays(1))
        { fehler = "Die Uhrzeit bitte als HH:MM, zum Beispiel 18:00."; return null; }

        // The date and time are read as local time, e.g. tomorrow plus 18:00, checked against the
        // local clock, then returned in UTC.
        var wann = DateTime.SpecifyKind(tag.Date + uhrzeit, DateTimeKind.Local);
        if (wann <= DateTime.Now) { fehler = "Der Zeitpunkt muss in der Zukunft liegen."; return null; }
        return wann.ToUniversalTime();
    }

    partial void OnWahlChanged(string value) => Aktualisiere();

    private void Aktualisiere()
    {
        foreach (var karte in Karten) karte.Gewaehlt = karte.Schluessel == Wahl;
        OnPropertyChanged(nameof(IstHandy));
        OnPropertyChanged(nameof(IstFunktion));
        OnPropertyChanged(nameof(Gewaehlte));
        OnPropertyChanged(nameof(Leiter));
        OnPropertyChanged(nameof(Planziele));
        OnPropertyChanged(nameof(HatPlan));
        OnPropertyChanged(nameof(OhnePlan));
        // A new selection resets the plan target to its first option and drops any pending
        // question.
        Planziel = Planziele.FirstOrDefault();
        Rueckfrage = null;
    }
}
