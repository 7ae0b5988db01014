using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Fahrzeuge;
using MibeNix.Contracts.Forum;
using MibeNix.Contracts.Karte;
using MibeNix.Forum;
using MibeNix.Contracts;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Spedition;
using System;
using System.Linq;
using System.Threading.Tasks;
using MibeNix.Auftragswache;
using MibeNix.Contracts.Companies;

namespace MibeNix.Niederlassungen;

/// <summary>Die Ansicht der eigenen Niederlassungen.</summary>
public sealed partial class NiederlassungenViewModel : ObservableObject, ISeitenabschied, IStandortseite
{
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstSchritt1), nameof(IstSchritt2), nameof(IstSchritt3), nameof(IstSchritt4), nameof(Schritt1Fertig), nameof(Schritt2Fertig), nameof(Schritt3Fertig), nameof(KannZurueck), nameof(ZeigeWeiter), nameof(Schritt1Stand), nameof(Schritt2Stand), nameof(Schritt3Stand), nameof(Schritt4Stand)), NotifyCanExecuteChangedFor(nameof(WeiterCommand))]
    public partial int Kaufschritt { get; set; } = 1;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannKaufen), nameof(KannFahrzeugKaufen), nameof(KannMieten), nameof(KeineNiederlassungen)), NotifyCanExecuteChangedFor(nameof(AufnehmenCommand), nameof(NimmGefahrenenAufCommand))]
    public partial bool Laedt { get; set; } = true;

    [ObservableProperty]
    public partial string Fehler { get; set; } = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatGewaehlte))]
    public partial Niederlassungskarte? Gewaehlte { get; set; }

    partial void OnGewaehlteKaufartChanged(Firmenart? value)
    {
        // Changing the purchase type invalidates the chosen city and restarts the wizard at step
        // one, before countries and the list are rebuilt for the new type.
        GewaehlteStadt = null;
        Kaufschritt = 1;
        OnPropertyChanged(nameof(KaufartIstSpedition));
        OnPropertyChanged(nameof(KaufartIstBus));
        OnPropertyChanged(nameof(Startplaetzetext));
        OnPropertyChanged(nameof(Guthaben));
        OnPropertyChanged(nameof(Guthabentext));
        OnPropertyChanged(nameof(Zaehlertext));

        SammleLaender();
        Siebe();
        MeldeGuthaben();
        MeldeListe();
    }

    partial void OnKaufeAnhaengerChanged(bool value)
    {
        OnPropertyChanged(nameof(KaufeLkw));

        // Switching between trucks and trailers drops the selected vehicle and resets the brand
        // filter, because the old choice may not exist in the other category.
        GewaehltesFahrzeug = null;
        GewaehlteMarke = AlleMarken;
        SammleMarken();
        SiebeFahrzeuge();
    }

    partial void OnGewaehlteMarkeChanged(string value) => SiebeFahrzeuge();

    partial void OnGewaehltesFahrzeugChanged(Kauffahrzeug? value) => AktualisiereKontext();

    partial void OnBlattChanged(string? value) => AktualisiereKontext();

    partial void OnBearbeiteStandortChanged(Niederlassungszeile? value)
    {
        var fahrzeug = OffenesFahrzeug;
        // Runs only while a vehicle is open for editing; clearing the target site leaves plate and
        // hint as they were.
        if (fahrzeug is null || value is null)
        {
            return;
        }

        var land = Laenderkennung.Kuerzel(value.Land, value.Spiel == 1);
        // Moving to another country proposes a fresh plate, avoiding plates already handed out;
        // same site or same country keeps the current plate.
        if (DarfOffenesZuweisen && value.Id != fahrzeug.NiederlassungId && land != fahrzeug.Laenderkuerzel)
        {
            BearbeiteKennzeichen = Kennzeichenmuster.Vorschlag(land, VergebeneKennzeichen(), Random.Shared);
            Umzughinweis = Uebersetzung.Text("Neues Land, neues Schild. Das Kennzeichen ist ein Vorschlag aus {0} und lässt sich ändern.", value.Land ?? Stadtanzeige.Name(value.Stadt));
        }
        else
        {
            BearbeiteKennzeichen = fahrzeug.Kennzeichen ?? "";
            // Staying at the current site clears the hint; any other target only warns that a free
            // parking slot is required.
            Umzughinweis = value.Id == fahrzeug.NiederlassungId ? "" : Uebersetzung.Text("Verschieben geht nur, wenn dort ein Stellplatz frei ist.");
        }
    }

    partial void OnSpielChanged(int value)
    {
        OnPropertyChanged(nameof(IstEts2));

        // A different game has its own sites, so any open sheet is closed before reloading.
        SchliesseBlatt();
        // Fire-and-forget: the load runs asynchronously and errors are not awaited here.
        _ = LadeAsync();
    }

    partial void OnSucheChanged(string value) => Siebe();

    partial void OnGewaehlteLandwahlChanged(Landwahl? value)
    {
        // Guard against a ping-pong with OnGewaehltesLandChanged, which sets GewaehlteLandwahl
        // back; without the comparison both handlers would keep reassigning each other.
        if (value is not null && value.Land != GewaehltesLand)
        {
            GewaehltesLand = value.Land;
        }

        MeldeKaufschritt();
    }

    partial void OnGewaehltesLandChanged(string? value)
    {
        GewaehlteStadt = null;
        GewaehlteLandwahl = Landkarten.FirstOrDefault(karte => karte.Land == value);

        Siebe();
        MeldeKaufschritt();
    }

    partial void OnNurBezahlbareChanged(bool value)
    {
        SammleLaender();
        Siebe();
    }

    partial void OnGewaehlteStadtChanged(Kaufstadt? value)
    {
        OnPropertyChanged(nameof(KaufHinweis));
        OnPropertyChanged(nameof(KannKaufen));
        OnPropertyChanged(nameof(Kaufbeschriftung));
        OnPropertyChanged(nameof(ErsteIstGeschenkt));
        OnPropertyChanged(nameof(StadtInfo));
        OnPropertyChanged(nameof(HatStadtInfo));
        OnPropertyChanged(nameof(KaufKontodanach));
        OnPropertyChanged(nameof(KaufKuerzel));
        OnPropertyChanged(nameof(KaufMuster));
        OnPropertyChanged(nameof(KaufDlctext));
        OnPropertyChanged(nameof(HatKaufDlc));
        OnPropertyChanged(nameof(KaufPreistext));

        MeldeKaufschritt();
        // Fire-and-forget lookup of companies for the new city; a null city is passed through as
        // well.
        _ = HoleFirmenAsync(value);
    }

    partial void OnGewaehlteFirmaChanged(Kauffirma? value) => MeldeKaufschritt();

    partial void OnGewaehlteChanged(Niederlassungskarte? oldValue, Niederlassungskarte? newValue)
    {
        // Leaving a card resets its pending dissolve question so it does not reappear when the
        // card is selected again.
        if (oldValue is not null)
        {
            oldValue.FragtAufloesen = false;
        }
    }

    [RelayCommand]
    private Task TrageFirmaNachAsync(Niederlassungskarte karte) => SucheFirmaAsync(karte);

    [RelayCommand(CanExecute = nameof(HatZiel))]
    private void SchlageKennzeichenVor() => NeuesKennzeichen();

    [RelayCommand(CanExecute = nameof(ZeigeGefahrenen))]
    private void UebernehmeGefahrenen() => OffeneNiederlassung();

    [RelayCommand(CanExecute = nameof(KannGefahrenenAufnehmen))]
    private Task NimmGefahrenenAufAsync() => NimmGefahrenenAufAsync(GefahrenesFahrzeug);

    /// <summary>
    /// Without a selected dealer vehicle the entry is taken up directly; otherwise it is placed
    /// through the company.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannAufnehmen))]
    private Task AufnehmenAsync() => GewaehltesFahrzeug is null ? NimmAufAsync() : StellePerFirmaAufAsync();

    [RelayCommand]
    private Task KaufeFahrzeugAsync() => AufnehmenPerFirmaAsync(GewaehltesFahrzeug, Erwerb.Kaufe);

    [RelayCommand]
    private Task MieteFahrzeugAsync() => AufnehmenPerFirmaAsync(GewaehltesFahrzeug, Erwerb.Miete);

    [RelayCommand]
    private Task HoleAusDerWerkstattAsync(Fahrzeugzeile fahrzeug) => HoleAusDerWerkstattAsync(fahrzeug, getankt: null);

    [RelayCommand]
    private Task BestelleDieselAsync(Niederlassungskarte karte) => BestelleDieselAsync(karte, auswaehlen: true);

    [RelayCommand]
    private Task BaueAusAsync(Ausbauwunsch wunsch) => ErweitereAsync(wunsch);

    [RelayCommand]
    private Task VerkaufeAsync(Fahrzeugzeile fahrzeug) => VerkaufeAsync(fahrzeug, frage: true);

    [RelayCommand]
    private Task LoeseMieteAbAsync(Fahrzeugzeile fahrzeug) => LoeseMieteAbAsync(fahrzeug, frage: true);

    [RelayCommand]
    private Task WeiseZuAsync(Fahrzeugwahl wahl) => WeiseZuAsync(wahl, frage: true);

    [RelayCommand]
    private void SchliesseBlatt() => Blatt = null;

    [RelayCommand]
    private void OeffneHaendler(object? karte) => Blatt = karte is string name ? Fahrzeughaendler.Kennung(name) : null;

    [RelayCommand]
    private void OeffneFahrzeug(Fahrzeugzeile fahrzeug)
    {
        SchliesseBlatt();
        OeffentlichesFahrzeug = fahrzeug;
    }

    [RelayCommand]
    private void FrageVerkauf() => FrageUeberFahrzeug = true;

    [RelayCommand]
    private void FrageAbloese() => FrageUeberFahrzeug = false;

    [RelayCommand]
    private void LasseFrage()
    {
        // Null means no sell or rent-termination question is open; true asks about selling, false
        // about ending the rental.
        FrageUeberFahrzeug = null;
        Gewaehlte?.SchliesseFrage();
    }

    [RelayCommand]
    private void Bearbeite()
    {
        if (OffenesFahrzeug is { } fahrzeug)
        {
            // Finds the row whose Id matches the vehicle's site across all cards; stays null if no
            // card contains it.
            BearbeiteStandort = Niederlassungen.FirstOrDefault(karte => karte.Zeilen.Any(zeile => zeile.Id == fahrzeug.NiederlassungId))?.Zeilen.FirstOrDefault(zeile => zeile.Id == fahrzeug.NiederlassungId);
        }

        MarkierterKunde = null;
        BearbeiteKennzeichen = OffenesFahrzeug?.Kennzeichen ?? "";
        Umzughinweis = null;
    }

    [RelayCommand]
    private Task SpeichereFahrzeugAsync() => BearbeiteStandort is { } ziel && ziel.Id != BearbeiteFahrzeug?.NiederlassungId ? VerlegeAsync(BearbeiteFahrzeug!, ziel, false) : SpeichereAsync(BearbeiteFahrzeug!, ZeigeBearbeiteWerkstatt);

    [RelayCommand(CanExecute = nameof(KannWeiter))]
    private void Weiter() => Schritt++;

    [RelayCommand]
    private void Zurueck()
    {
        // Any step back discards the chosen city.
        GewaehlteStadt = null;
        // Steps back through the wizard; from the first step it resets initialisation and leaves
        // the page through the Zurueckgehen callback, if one is set.
        if (Schritt > 1)
        {
            Schritt--;
        }
        else
        {
            Initialisiert = false;
            Zurueckgehen?.Invoke();
        }
    }
}
