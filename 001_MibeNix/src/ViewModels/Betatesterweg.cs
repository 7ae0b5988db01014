/*
 * Sorts beta tester rows into four board columns and works out the warning banner shown above
 * them. Verteile turns each row into a card, fills each column with its own filter, then sets the
 * next check time and both counts. The observable properties re-raise the computed texts, so the
 * banner follows those last three assignments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Der Weg der Betatester. Vier Spalten.
/// </summary>
public sealed partial class Betatesterweg : ObservableObject
{
    public Betatesterweg()
    {
        // Property initializers run before this body, so all four columns already exist here; the
        // array fixes their display order.
        Spalten = new[] { Bewerbungen, Aktiv, BaldEntzug, Vorbei };
    }

    public IReadOnlyList<Betatesterspalte> Spalten { get; }

    public Betatesterspalte Bewerbungen { get; } = new()
    {
        Titel = "Bewerbungen",
        Satz = "Prüfung grün heißt alles erfüllt."
    };

    public Betatesterspalte Aktiv { get; } = new()
    {
        Titel = "Aktiv",
        Satz = "Geben regelmäßig Sterne."
    };

    public Betatesterspalte BaldEntzug { get; } = new()
    {
        Titel = "Bald Entzug",
        Satz = "Weniger als 8 Tage auf der Uhr."
    };

    public Betatesterspalte Vorbei { get; } = new()
    {
        Titel = "Pause und vorbei",
        Satz = "Pausiert, abgelehnt, ehemalig."
    };

    /// <summary>
    /// Replaced whole on each Verteile call and empty until the first one.
    /// </summary>
    public IReadOnlyList<Betatesterkarte> Alle { get; private set; } = [];

    public bool WacheRuhig => Gefaehrdet == 0;
    public bool WacheGelb => Gefaehrdet > 0;
    public string Wachezahl => $"{Gefaehrdet} Tester";

    /// <summary>
    /// The stored time is read as UTC and shown in local time; with no time this part is empty, so
    /// each text still ends at its period.
    /// </summary>
    private string Pruefsatz => NaechstePruefungAm is { } am
        ? $" Nächste Prüfung {DateTime.SpecifyKind(am, DateTimeKind.Utc).ToLocalTime():dd.MM. HH:mm}."
        : "";

    /// <summary>
    /// Starts with a space. With RausBeiPruefung 2 the middle reads ", davon 2 schon bei der
    /// nächsten Prüfung"; with 0 it is dropped.
    /// </summary>
    public string Wachetext => " fallen in den nächsten 7 Tagen raus, wenn keine Sterne kommen"
        + (RausBeiPruefung > 0 ? $", davon {RausBeiPruefung} schon bei der nächsten Prüfung" : "")
        + "." + Pruefsatz;

    public string Ruhigtext => "Alle aktiven Tester haben in letzter Zeit Sterne gegeben." + Pruefsatz;

    public string Erinnerntext => $"Alle {Gefaehrdet} erinnern";

    /// <summary>
    /// The one count behind the banner: 0 gives the calm state and anything above gives yellow.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WacheRuhig))]
    [NotifyPropertyChangedFor(nameof(WacheGelb))]
    [NotifyPropertyChangedFor(nameof(Wachezahl))]
    [NotifyPropertyChangedFor(nameof(Wachetext))]
    [NotifyPropertyChangedFor(nameof(Erinnerntext))]
    public partial int Gefaehrdet { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Wachetext))]
    public partial int RausBeiPruefung { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Wachetext))]
    [NotifyPropertyChangedFor(nameof(Ruhigtext))]
    public partial DateTime? NaechstePruefungAm { get; set; }

    /// <summary>
    /// Cards matching no filter stay only in Alle. BaldEntzug ignores the active flag and sorts by
    /// remaining days, lowest first, while Aktiv leaves those cards out.
    /// </summary>
    public void Verteile(IEnumerable<Betatesterzeile> zeilen, Betatestereinstellungen regeln, bool darf)
    {
        var liste = new List<Betatesterkarte>();
        liste.AddRange(zeilen.Select(zeile => new Betatesterkarte(zeile, regeln, darf)));
        Alle = liste;

        Bewerbungen.Fuelle(Alle.Where(karte => karte.IstOffen));
        Aktiv.Fuelle(Alle.Where(karte => karte.IstAktiv && !karte.BaldEntzug));
        BaldEntzug.Fuelle(Alle.Where(karte => karte.BaldEntzug).OrderBy(karte => karte.RestTage));
        Vorbei.Fuelle(Alle.Where(karte => karte.IstPausiert || karte.IstAbgelehnt || karte.IstEhemalig));

        // Set after the columns are filled because both counts are read from BaldEntzug; a null
        // regeln clears the check time.
        NaechstePruefungAm = regeln?.NaechstePruefungAm;
        RausBeiPruefung = BaldEntzug.Karten.Count(karte => karte.FaelltRaus);
        Gefaehrdet = BaldEntzug.Karten.Count;
    }
}

/// <summary>
/// ToString returns Name, so a list shows 15 as "15 Minuten".
/// </summary>
public sealed record Minutenwahl(int Minuten)
{
    public string Name => $"{Minuten} Minuten";
    public override string ToString() => Name;
}
