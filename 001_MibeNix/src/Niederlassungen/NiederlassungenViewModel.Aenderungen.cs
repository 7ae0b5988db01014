/*
 * Keeps the branch view model consistent by reacting to changes of its observable properties
 * through the toolkit's partial change hooks. A change re-raises notifications for derived
 * properties and rebuilds the filtered country, city, brand and vehicle lists. The country and
 * country-choice hooks set each other until both agree. Picking a city refreshes the purchase
 * display properties and starts loading firms. Switching the game closes the sheet and reloads
 * everything in the background.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Karte;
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
    partial void OnGewaehlteKaufartChanged(Firmenart? value)
    {
        // A new purchase type restarts the flow at step 1 with no city, so a city picked for the
        // old type cannot carry over.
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

        GewaehltesFahrzeug = null;
        // Resetting the brand to AlleMarken before SammleMarken keeps a brand from the other
        // vehicle kind out of the filter.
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
        if (fahrzeug is null || value is null)
        {
            return;
        }

        // The second argument is true only for game 1, so the same country name can yield a
        // different code per game.
        var land = Laenderkennung.Kuerzel(value.Land, value.Spiel == 1);
        // A new plate is proposed only when a move is allowed to a different branch in a different
        // country; a move within the same country keeps the plate.
        if (DarfOffenesZuweisen && value.Id != fahrzeug.NiederlassungId && land != fahrzeug.Laenderkuerzel)
        {
            BearbeiteKennzeichen = MibeNix.Contracts.Karte.Kennzeichenmuster.Vorschlag(land, VergebeneKennzeichen(), Random.Shared);
            Umzughinweis = Uebersetzung.Text("Neues Land, neues Schild. Das Kennzeichen ist ein Vorschlag aus {0} und lässt sich ändern.", value.Land ?? Stadtanzeige.Name(value.Stadt));
        }
        else
        {
            BearbeiteKennzeichen = fahrzeug.Kennzeichen ?? "";
            // Returning to the vehicle's own branch clears the hint; any other branch gets the
            // free-slot hint.
            Umzughinweis = value.Id == fahrzeug.NiederlassungId ? "" : Uebersetzung.Text("Verschieben geht nur, wenn dort ein Stellplatz frei ist.");
        }
    }

    partial void OnSpielChanged(int value)
    {
        OnPropertyChanged(nameof(IstEts2));

        SchliesseBlatt();
        _ = LadeAsync();
    }

    partial void OnSucheChanged(string value) => Siebe();

    partial void OnGewaehlteLandwahlChanged(Landwahl? value)
    {
        // Assigning only on a real difference stops this hook and OnGewaehltesLandChanged from
        // repeatedly setting each other.
        if (value is not null && value.Land != GewaehltesLand)
        {
            GewaehltesLand = value.Land;
        }

        MeldeKaufschritt();
    }

    partial void OnGewaehltesLandChanged(string? value)
    {
        GewaehlteStadt = null;
        // FirstOrDefault gives null when no card shows this country, leaving no country choice
        // selected.
        GewaehlteLandwahl = Landkarten.FirstOrDefault(karte => karte.Land == value);

        Siebe();
        MeldeKaufschritt();
    }

    partial void OnNurBezahlbareChanged(bool value)
    {
        // The affordability filter also narrows the country list, not just the cities.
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
        // Firms load without awaiting, also when the city was cleared to null.
        _ = HoleFirmenAsync(value);
    }

    partial void OnGewaehlteFirmaChanged(Kauffirma? value) => MeldeKaufschritt();

    partial void OnGewaehlteChanged(Niederlassungskarte? oldValue, Niederlassungskarte? newValue)
    {
        if (oldValue is not null)
        {
            // Only the previously chosen card loses its pending dissolve question, so it does not
            // reappear on re-selection.
            oldValue.FragtAufloesen = false;
        }
    }

    [RelayCommand(CanExecute = nameof(KannAufnehmen))]
    private Task AufnehmenAsync() => NimmLkwAufAsync();
}
