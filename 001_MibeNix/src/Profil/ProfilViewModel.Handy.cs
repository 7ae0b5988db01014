/*
 * Handles the phone and overlay parts of the profile page: it loads both statuses together,
 * creates or revokes a pairing code, opens the phone shop tile and redeems an overlay key after a
 * consent dialog. The pairing commands share Kopplungsinhalt, Kopplungscode and Kopplungstext, and
 * a non-empty Kopplungsinhalt is what switches the pairing display and button text on. Each API
 * call catches ApiException and reports its message through Melde.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Services;
using MibeNix.ViewModels;

namespace MibeNix.Profil;

public sealed partial class ProfilViewModel : ObservableObject, IProfilseite, ISeitenabschied
{
    /// <summary>
    /// A null Handystand yields false, so the unpair option stays hidden until a status has loaded.
    /// </summary>
    public bool ZeigeHandyAbmelden => Handystand?.HatHandy == true;

    public string HandyPreistext => Uebersetzung.Text("Im Shop kaufen, {0}", Handyregeln.Preistext);

    public string Kopplungsknopftext => ZeigeKopplung
        ? Uebersetzung.Text("Neuen Code erzeugen")
        : Uebersetzung.Text("Code für die Handy-App");

    public bool ZeigeKopplung => Kopplungsinhalt.Length > 0;

    private async Task LadeHandystandAsync()
    {
        try
        {
            // Both requests start before either is awaited, so they run concurrently; if one
            // fails, WhenAll throws and neither property is assigned.
            var stand = _api.HandystandAsync();
            var overlay = _api.OverlaystandAsync();
            await Task.WhenAll(stand, overlay);
            Handystand = await stand;
            Overlaystand = await overlay;
        }
        catch (ApiException loesch)
        {
            Melde(loesch.Message);
        }
    }

    [RelayCommand]
    private async Task HandyVerbindenAsync()
    {
        try
        {
            var koepfen = await _api.HandykopplungAsync();
            Kopplungsinhalt = Handyregeln.Kopplungsadresse(koepfen.Code);
            // Der lesbare Code mit Bindestrich.
            Kopplungscode = koepfen.Code[..5] + "-" + koepfen.Code[5..];
            Kopplungstext = Uebersetzung.Text(
                "Gültig bis {0:HH:mm} Uhr. Danach einfach einen neuen erzeugen.",
                DateTime.SpecifyKind(koepfen.GueltigBisAm, DateTimeKind.Utc).ToLocalTime());
        }
        catch (ApiException loesch)
        {
            Melde(loesch.Message);
        }
    }

    [RelayCommand]
    private async Task HandyAbmeldenAsync()
    {
        try
        {
            await _api.HandyAbmeldenAsync();
            // Clearing Kopplungsinhalt makes ZeigeKopplung false, which hides the old code and
            // resets the button text.
            Kopplungsinhalt = "";
            Kopplungscode = "";
            Melde(Uebersetzung.Text("Das Handy ist getrennt. Offene Codes gelten nicht mehr."));
            await LadeHandystandAsync();
        }
        catch (ApiException loesch)
        {
            Melde(loesch.Message);
        }
    }

    [RelayCommand]
    private Task HandyKaufenAsync() => ShopOeffnenAsync(_shopkacheln.FirstOrDefault(kachel => kachel.Artikel.Produkt == Shopprodukt.Handy));

    [RelayCommand]
    private async Task OverlaySchluesselEinloesenAsync()
    {
        var schluessel = OverlaySchluesselEingabe.Trim();
        // Whitespace-only input returns before any consent dialog.
        if (schluessel.Length == 0)
        {
            return;
        }

        var zugestimmt = await _oberflaeche.FrageZustimmungAsync(
            Uebersetzung.Text("Digitalen Produktschlüssel einlösen"),
            Uebersetzung.Text("Mit dem Einlösen dieses Produktschlüssels wird der digitale Inhalt entgegengenommen und sofort nutzbar gemacht. Dein Widerrufsrecht erlischt dadurch in diesem Moment (§ 356 Abs. 5 BGB)."),
            Uebersetzung.Text("Ich bestätige, dass mein Widerrufsrecht mit dem Einlösen erlischt."));
        // Null means the dialog was dismissed; any non-null answer counts as consent.
        if (zugestimmt == null)
        {
            return;
        }

        try
        {
            await _api.OverlaySchluesselEinloesenAsync(
                new Overlayschluesselwunsch(schluessel, "1.0"));
            // The input is cleared only after a successful redemption, so a failed key stays
            // available to retry.
            OverlaySchluesselEingabe = "";
            Melde(Uebersetzung.Text("Das Overlay ist jetzt freigeschaltet."));
            await _oberflaeche.ZeigeGlueckwunschAsync(
                Uebersetzung.Text("Willkommen an Bord"),
                Uebersetzung.Text("Das Ingame-Overlay ist ab jetzt freigeschaltet. Viel Spaß auf der Straße."));
            await LadeOverlaystandAsync();
        }
        catch (ApiException loesch)
        {
            Melde(loesch.Message);
        }
    }
}
