/*
 * Parts of the profile page's view model covering the beta-tester programme, star feedback, local
 * app settings, leaving the company, the launcher path and the shop for overlay, phone and
 * jewelry. Uebernimm copies the session user into the page's fields and starts the loads of beta
 * status, application state, private shop and company view; loading the beta status in turn loads
 * the overlay status. Commands call _api, store the state the server returns in Betatesterstand,
 * Overlaystand or Privatshop, and report through Fehler or the short-lived Meldung. The computed
 * display properties are all read from those stored states, plus Handystand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Services;
using MibeNix.ViewModels;

namespace MibeNix.Profil;

/// <summary>Die eigene Seite. Profil, Einstellungen und gefährliche Aktionen liegen hintereinander.</summary>
public sealed partial class ProfilViewModel : ObservableObject, ISeitenabschied, IProfilseite
{
    /// <summary>Zeigt die Standtafel des Beta-Tests.</summary>
    public bool ZeigtBetaStandtafel => Betatesterstand is { IstAktiv: false };

    /// <summary>Zeigt die Discord-Zeile unter dem Namen.</summary>
    public bool ZeigtDiscordZeile => Betatesterstand is { DiscordVerknuepft: true, Stand: not "Voraus" };

    /// <summary>Überschrift des Passfelds.</summary>
    public string Passfeldname => Betatesterstand is { IstAktiv: true } or { IstDeaktiviert: true }
        ? Uebersetzung.Text("Tester seit")
        : Uebersetzung.Text("Fassung");

    /// <summary>Inhalt des Passfelds: Stand des eigenen Versionskanals.</summary>
    public string Passwert => Betatesterstand is { IstAktiv: true } or { IstDeaktiviert: true }
        ? Betatesterstand.Seittext
        : Vorabversionen ? Uebersetzung.Text("Open Beta") : Uebersetzung.Text("Stabil");

    /// <summary>Zeigt den Einstieg, solange die Bewerbung offen ist.</summary>
    public bool ZeigtVoraussetzungen => Betatesterstand is { IstAktiv: false, IstDeaktiviert: false };

    /// <summary>Ob genug Aufträge beendet sind.</summary>
    public bool AuftraegeErfuellt => Betatesterstand?.AuftraegeErfuellt ?? false;

    /// <summary>Ob das Konto alt genug ist.</summary>
    public bool KontoTageErfuellt => Betatesterstand?.KontoTageErfuellt ?? false;

    /// <summary>Ob Discord verknüpft ist.</summary>
    public bool DiscordErfuellt => Betatesterstand?.DiscordVerknuepft ?? false;

    /// <summary>Stand der bisher beendeten Aufträge.</summary>
    public string Auftraegetext => Betatesterstand?.Auftraegetext ?? "";

    /// <summary>Stand des Kontoalters.</summary>
    public string KontoTagetext => Betatesterstand?.KontoTagetext ?? "";

    /// <summary>Stand der Discord-Verknüpfung.</summary>
    public string Discordtext => Betatesterstand?.Discordtext ?? "";

    /// <summary>Ob der angemeldete Nutzer Beta-Tester ist.</summary>
    public bool IstBetaTester => Betatesterstand?.IstAktiv ?? false;

    /// <summary>Ob die Beta-Zeit gerade ruht.</summary>
    public bool IstBetaPausiert => Betatesterstand?.IstDeaktiviert ?? false;

    /// <summary>Ob der Knopf für die Discord-Verknüpfung angeboten wird.</summary>
    public bool ZeigtDiscordKnopf => Betatesterstand is { DiscordVerknuepft: false };

    /// <summary>Ob die Discord-Verknüpfung geändert werden darf.</summary>
    public bool ZeigtDiscordWechsel => Betatesterstand is { DiscordVerknuepft: true };

    /// <summary>Ob ein Nutzer sich als Beta-Tester bewerben darf.</summary>
    public bool ZeigtBetaBewerbung => Betatesterstand is { DiscordVerknuepft: true, IstAktiv: false, IstDeaktiviert: false };

    /// <summary>Anzeige der Motivationszahl.</summary>
    public string Motivationszahl => $"{BetaMotivation.Trim().Length} / {Betatesterregeln.MotivationHoechstlaenge}";

    /// <summary>Anzeige der gewählten Sterne in Worten.</summary>
    public string Sternetext => SterneAuswahl switch
    {
        1 => Uebersetzung.Text("1 von 5, schlecht"),
        2 => Uebersetzung.Text("2 von 5, geht so"),
        3 => Uebersetzung.Text("3 von 5, in Ordnung"),
        4 => Uebersetzung.Text("4 von 5, gut"),
        5 => Uebersetzung.Text("5 von 5, sehr gut"),
        _ => Uebersetzung.Text("Noch nichts gewählt")
    };

    /// <summary>Anzeige der gewählten Sterne als Bild.</summary>
    public string SterneAuswahlBild => new string('★', SterneAuswahl) + new string('☆', 5 - SterneAuswahl);

    /// <summary>Anzeige der Kommentarzahl.</summary>
    public string Kommentarzahl => $"{SterneKommentar.Trim().Length} / {Betatesterregeln.SterneKommentarHoechstlaenge}";

    /// <summary>
    /// Bound to the star buttons, each of which passes its count as a string parameter.
    /// </summary>
    [RelayCommand]
    private void WaehleSterne(string wert)
    {
        // A parameter that does not parse leaves the selection as it was; any parsed number is
        // taken as it is, and SterneAbgebenAsync checks it before sending.
        if (int.TryParse(wert, out var sterne)) SterneAuswahl = sterne;
    }

    /// <summary>
    /// Fetches the beta-tester status, reports the chosen update channel and refreshes the overlay
    /// status, then turns Open Beta off if the status says the user is not an active tester.
    /// </summary>
    private async Task LadeBetatesterstandAsync()
    {
        try
        {
            // An ApiException from this call is swallowed by the catch below, so the previous
            // Betatesterstand stays and nothing is shown to the user.
            var stand = await _api.BetatesterstandAsync();
            Betatesterstand = stand;
            // Neither this call nor the next is awaited, so the channel check below runs while
            // they are still under way.
            _api.OverlayKanalMeldenAsync(Vorabversionen);
            LadeOverlaystandAsync();
            // IstBetaTester reads the status just stored, so a paused tester (IstAktiv false) with
            // Open Beta switched on is moved back to stable as well.
            if (Vorabversionen && !IstBetaTester)
            {
                _einstellungen.Vorabversionen = false;
                // The setting is changed on _einstellungen directly rather than through the
                // Vorabversionen property, so bound controls are notified here by hand.
                OnPropertyChanged(nameof(Vorabversionen));
                Melde(Uebersetzung.Text("Die Open Beta ist ohne Beta-Tester-Status aus, du kannst dich neu bewerben."));
                // Switches the installed channel to stable, matching the setting that was just
                // cleared.
                await _anschluss.WechsleKanalAsync(false);
            }
        }
        catch (ApiException) { }
    }

    /// <summary>
    /// Asks the server to start Discord linking and opens the address it returns.
    /// </summary>
    [RelayCommand]
    private async Task VerknuepfeDiscordAsync()
    {
        Fehler = "";
        try
        {
            var anstoss = await _api.BetatesterDiscordStartAsync();
            // When the server is not ready, its hint is shown as a message and no browser is
            // opened.
            if (!anstoss.Bereit)
            {
                Melde(anstoss.Hinweis);
                return;
            }
            _oberflaeche.Oeffne(anstoss.Adresse);
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>
    /// Sends the trimmed motivation text as a beta application, then reloads the status so the
    /// application controls reflect the new state.
    /// </summary>
    [RelayCommand]
    private async Task BetaBewerbenAsync()
    {
        Fehler = "";
        Meldung = "";
        var text = BetaMotivation.Trim();
        // Text made only of whitespace trims to length 0 and is refused here without calling the
        // server.
        if (text.Length == 0)
        {
            Fehler = Uebersetzung.Text("Bitte schreib kurz, warum du Beta-Tester werden willst.");
            return;
        }
        try
        {
            await _api.BetatesterBewerbenAsync(new Betabewerbungswunsch(text));
            // The text is cleared only after the server accepted it; on an ApiException the user
            // keeps what they wrote.
            BetaMotivation = "";
            Melde(Uebersetzung.Text("Bewerbung ist raus, wir melden uns."));
            // The reload updates Betatesterstand, so ZeigtBetaBewerbung, ZeigtVoraussetzungen and
            // the related properties are read again from the new status.
            await LadeBetatesterstandAsync();
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>
    /// Sends the chosen stars with the trimmed comment and resets the form after success.
    /// </summary>
    [RelayCommand]
    private async Task SterneAbgebenAsync()
    {
        Fehler = "";
        Meldung = "";
        // Betatesterregeln.SterneGueltig decides which counts may be sent; a selection of 0, the
        // value after a reset, is expected to fail this check.
        if (!Betatesterregeln.SterneGueltig(SterneAuswahl))
        {
            Fehler = Uebersetzung.Text("Bitte erst eine Sternebewertung anklicken.");
            return;
        }
        try
        {
            await _api.BetatesterSterneAsync(new Sternebewertungswunsch(SterneAuswahl, SterneKommentar.Trim()));
            // After the reset, Sternetext falls to its default case and SterneAuswahlBild becomes
            // five empty stars: zero filled plus 5 - 0 = 5 outlined.
            SterneAuswahl = 0;
            SterneKommentar = "";
            Melde(Uebersetzung.Text("Danke für dein Feedback."));
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>Ob die App mit Windows mitstartet.</summary>
    public bool MitWindowsStarten
    {
        get => _einstellungen.MitWindowsStarten;
        // Returning early on an equal value avoids a change notification that nothing caused;
        // otherwise the value is written to _einstellungen first and then announced.
        set { if (_einstellungen.MitWindowsStarten == value) return; _einstellungen.MitWindowsStarten = value; OnPropertyChanged(); }
    }

    /// <summary>Ob die App beim Schließen im Tray weiterläuft.</summary>
    public bool ImHintergrundWeiterlaufen
    {
        get => _einstellungen.ImHintergrundWeiterlaufen;
        set { if (_einstellungen.ImHintergrundWeiterlaufen == value) return; _einstellungen.ImHintergrundWeiterlaufen = value; OnPropertyChanged(); }
    }

    /// <summary>Ob im TruckersMP-Tab Deko liegt.</summary>
    public bool Eventdeko
    {
        // Same pattern as MitWindowsStarten: the getter reads _einstellungen and the setter writes
        // and notifies only on a real change.
        get => _einstellungen.Eventdeko;
        set { if (_einstellungen.Eventdeko == value) return; _einstellungen.Eventdeko = value; OnPropertyChanged(); }
    }

    /// <summary>Vollständiger Pfad des TruckersMP-Launchers.</summary>
    public string TruckersMpVollerPfad => _einstellungen.TruckersMpLauncher ?? "";


    /// <summary>Gekürzte Anzeige des TruckersMP-Launchers.</summary>
    public string TruckersMpPfad
    {
        // Shortens the stored launcher path to its last folder and file name for display;
        // TruckersMpVollerPfad keeps the full text.
        get
        {
            var pfad = _einstellungen.TruckersMpLauncher;
            // Null, empty and whitespace-only paths all count as not set.
            if (string.IsNullOrWhiteSpace(pfad)) return Uebersetzung.Text("nicht festgelegt");
            var datei = System.IO.Path.GetFileName(pfad);
            // GetDirectoryName can return null, which is turned into an empty string so
            // GetFileName yields an empty folder name.
            var ordner = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(pfad) ?? "");
            // For C:\Games\TruckersMP\Launcher.exe this gives …\TruckersMP\Launcher.exe; for
            // C:\Launcher.exe the folder part of C:\ is empty, so only Launcher.exe is shown.
            return ordner.Length == 0 ? datei : $"…{System.IO.Path.DirectorySeparatorChar}{ordner}{System.IO.Path.DirectorySeparatorChar}{datei}";
        }
    }

    /// <summary>
    /// Copies the session user into the page's bindable fields and starts the loads that depend on
    /// the user; with no user every field falls back to empty, false or null.
    /// </summary>
    private void Uebernimm()
    {
        // While _laedt is true, SpeichereAsync returns at once, so any save triggered by the
        // assignments below is skipped; the finally clears the flag even if an assignment throws.
        _laedt = true;
        try
        {
            var nutzer = _sitzung.User;
            Anzeigename = nutzer?.DisplayName ?? "";
            Wunschname = Anzeigename;
            // These three loads are started without awaiting, so they complete after Uebernimm has
            // returned and fill their states later.
            LiesAntragAsync();
            LadeBetatesterstandAsync();
            LadePrivatshopAsync();
            SteamId = nutzer?.SteamId ?? "";
            AvatarUrl = nutzer?.AvatarUrl;
            Spedition = nutzer?.CompanyName ?? "";
            Rolle = nutzer?.RoleName ?? "";
            IstInhaber = nutzer?.IsOwner ?? false;
            ImBusunternehmen = nutzer?.ImBusunternehmen ?? false;
            Firmenname = Spedition;
            Firmenrolle = Rolle;
            // HatFirmenreiter is raised by hand because it depends on values set just above.
            OnPropertyChanged(nameof(HatFirmenreiter));
            // Beim ersten Mal gilt der Reiter der Firma, in der du gerade bist.
            if (Firma == Firmenart.None && nutzer is not null) Firma = nutzer.Firmenart;
            // Started without awaiting, after Firma has been set from the user when it was still
            // None.
            ZeigeFirmaAsync();
            // Names the company kind the user does not belong to yet: with a CompanyId but no
            // SpeditionId it is Spedition; with SpeditionId but no BusunternehmenId it is
            // Busunternehmen; with both, or with no CompanyId at all, it is null.
            FehlendeFirma = nutzer?.CompanyId is null ? null
                : nutzer.SpeditionId is null ? Firmenart.Spedition
                : nutzer.BusunternehmenId is null ? Firmenart.Busunternehmen
                : null;
            Sprachausgabe = nutzer?.TtsEnabled ?? false;
            // When leaving is not allowed, an open leave panel is closed and its reason discarded.
            if (!KannVerlassen) { AustrittOffen = false; Austrittsgrund = ""; }
            // The language code is compared without regard to case; with no match, or no user, the
            // first entry of Sprachen.Alle is used.
            Sprache = Sprachen.Alle.FirstOrDefault(s => string.Equals(s.Kennung, nutzer?.Language, StringComparison.OrdinalIgnoreCase))
                      ?? Sprachen.Alle[0];
        }
        finally
        {
            _laedt = false;
        }
    }

    /// <summary>
    /// Saves language and text-to-speech settings and puts the user returned by the server into the
    /// session.
    /// </summary>
    private async Task SpeichereAsync()
    {
        // Does nothing while Uebernimm is filling the fields or when no language is selected,
        // since Sprache.Kennung is needed for the request.
        if (_laedt || Sprache is null) return;
        Fehler = "";
        try
        {
            var neu = await _api.SpeichereEinstellungenAsync(new EinstellungenRequest(Sprache.Kennung, Sprachausgabe));
            // The server's answer replaces the session user, so the session holds what the server
            // actually stored.
            _sitzung.Set(neu);
            Melde(Uebersetzung.Text("Gespeichert."));
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }

    /// <summary>
    /// Opens or closes the leave panel, starting each time with an empty reason and no error.
    /// </summary>
    [RelayCommand]
    private void ZeigeAustritt()
    {
        if (!KannVerlassen) return;
        Austrittsgrund = "";
        Fehler = "";
        AustrittOffen = !AustrittOffen;
    }

    /// <summary>
    /// Leaves the current company with the trimmed reason and puts the returned user into the
    /// session.
    /// </summary>
    [RelayCommand]
    private async Task VerlasseSpeditionAsync()
    {
        // AustrittBereit gates the request, so the command cannot run while the form is not ready.
        if (!AustrittBereit) return;
        // Set for the length of the request; the finally resets it on success and on failure
        // alike.
        AustrittLaeuft = true;
        Fehler = "";
        try
        {
            // The session read before the await is the one updated afterwards.
            var sitzung = _sitzung;
            var neu = await FirmenApi.SpeditionVerlassenAsync(new LeaveCompanyRequest(Austrittsgrund.Trim()));
            sitzung.Set(neu);
            AustrittOffen = false;
            Austrittsgrund = "";
            // The wording depends on ImBusunternehmen, the field filled in by Uebernimm.
            Melde(ImBusunternehmen
                ? Uebersetzung.Text("Du hast das Busunternehmen verlassen.")
                : Uebersetzung.Text("Du hast die Spedition verlassen."));
        }
        catch (ApiException ex) { Fehler = ex.Message; }
        finally { AustrittLaeuft = false; }
    }

    /// <summary>
    /// Lets the user pick the launcher file and stores it through _anschluss.
    /// </summary>
    [RelayCommand]
    private async Task WaehleTruckersMpAsync()
    {
        var pfad = await _oberflaeche.WaehleDateiAsync(Profildatei.TruckersMp);
        // A null path means the file dialog was cancelled; nothing is stored and no message is
        // shown.
        if (pfad is null) return;
        _anschluss.MerkeTruckersMp(pfad);
        // Both path properties are computed from _einstellungen, so each is announced so the
        // display reads the new path.
        OnPropertyChanged(nameof(TruckersMpPfad));
        OnPropertyChanged(nameof(TruckersMpVollerPfad));
        Melde(Uebersetzung.Text("Launcher gespeichert."));
    }

    /// <summary>
    /// Shows a message and starts its removal timer without awaiting it.
    /// </summary>
    private void Melde(string text)
    {
        Meldung = text;
        LeereMeldungAsync(text);
    }

    /// <summary>
    /// After four seconds it clears the message only if it is still the same text, so a newer
    /// message is not wiped by an older timer: with A shown at 0 s and B at 2 s, the first timer at
    /// 4 s finds B and leaves it.
    /// </summary>
    private async Task LeereMeldungAsync(string text)
    {
        await Task.Delay(TimeSpan.FromSeconds(4));
        if (Meldung == text) Meldung = "";
    }

    /// <summary>Ob der Reiter gezeigt wird.</summary>
    public bool DarfFahrtoverlaySehen => Overlaystand is { } stand && (stand.IstStable || _anschluss.LaeuftInDerBeta);

    /// <summary>Alle Artikel, die der Kunde in der App sehen darf.</summary>
    public IReadOnlyList<Shopkachel> Shopliste => _shopkacheln
        .Where(kachel => kachel.Artikel.IstOverlay || HandyFreigegeben)
        .ToList();

    /// <summary>Die Kacheln des Overlays.</summary>
    public IReadOnlyList<Shopkachel> Overlaykacheln => _shopkacheln.Where(kachel => kachel.Artikel.IstOverlay).ToList();

    /// <summary>Die Kachel des Handys.</summary>
    public Shopkachel Handykachel => _shopkacheln.First(kachel => kachel.Artikel.Produkt == Shopprodukt.Handy);

    /// <summary>Die Vergleichszeilen.</summary>
    public IReadOnlyList<Shopvergleichszeile> Shopvergleich => Shopregeln.Vergleich;

    /// <summary>
    /// Switches the profile page to its shop section.
    /// </summary>
    [RelayCommand]
    public void ZeigeShop() => Bereich = Profilbereich.Shop;

    /// <summary>
    /// Fetches the overlay status; on an ApiException the previous Overlaystand is kept.
    /// </summary>
    private async Task LadeOverlaystandAsync()
    {
        try
        {
            var stand = await _api.OverlaystandAsync();
            Overlaystand = stand;
        }
        catch (ApiException) { }
    }

    /// <summary>
    /// Starts the free overlay trial after the user has agreed in a consent dialog, then reloads
    /// the overlay status.
    /// </summary>
    [RelayCommand]
    private async Task OverlayProbezeitStartenAsync()
    {
        var zustimmung = await _oberflaeche.FrageZustimmungAsync(
            Uebersetzung.Text("Kostenlose Probezeit starten"),
            Uebersetzung.Text("Das Ingame-Overlay lässt sich 14 Tage lang kostenlos testen. Nach Ablauf der Probezeit muss ein Paket gekauft werden, sonst schaltet sich das Overlay ab."),
            Uebersetzung.Text("Ich habe das gelesen und möchte die Probezeit jetzt starten."));
        // A null answer means the dialog was cancelled; the trial is not started and Fehler is
        // left as it was.
        if (zustimmung is null) return;
        Fehler = "";
        try
        {
            // Sends the fixed string shown together with DetailGeoeffnet from the consent answer,
            // which records whether the user opened the details.
            await _api.OverlayProbezeitStartenAsync(new Overlayprobezeitwunsch("1.0", zustimmung.DetailGeoeffnet));
            Melde(Uebersetzung.Text("Die Probezeit läuft jetzt, 14 Tage lang."));
            // The reload lets Overlaystand and the properties derived from it show the running
            // trial.
            await LadeOverlaystandAsync();
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>
    /// Opens the shop in the browser for a tile, asking first for a gift recipient and, for the
    /// overlay, for billing data; cancelling either dialog ends the purchase without a server call.
    /// </summary>
    [RelayCommand]
    private async Task ShopOeffnenAsync(Shopkachel? kachel)
    {
        Shopempfaenger? empfaenger = null;
        // Only tiles marked as gifts ask for a recipient; the dialog searches recipients through
        // _api as the user types.
        if (kachel is { AlsGeschenk: true })
        {
            empfaenger = await _oberflaeche.FrageGeschenkempfaengerAsync(kachel.Artikel.Name,
                async (suche, ct) => await _api.ShopempfaengerAsync(suche, ct));
            if (empfaenger is null) return;
        }
        // The overlay is sold with an invoice: whoever has no billing data on file gives it once
        // before the shop opens; cancelling that dialog ends the purchase as well.
        Rechnungsdaten? rechnung = null;
        // With no overlay status loaded this pattern does not match, so no billing data are asked
        // for; a null tile also skips both dialogs.
        if (kachel is { Artikel.IstOverlay: true } && Overlaystand is { IstBefreit: false, RechnungsdatenVorhanden: false })
        {
            // The Steam ID is passed to the billing dialog.
            rechnung = await _oberflaeche.FrageRechnungsdatenAsync(SteamId);
            if (rechnung is null) return;
        }
        try
        {
            if (rechnung is not null)
            {
                // Billing data are saved before the shop link is requested, and the overlay status
                // is reloaded so RechnungsdatenVorhanden is true next time and the dialog is not
                // shown again.
                await _api.RechnungsdatenSpeichernAsync(rechnung);
                await LadeOverlaystandAsync();
            }
            // A null tile sends a null product; the recipient ID is null for purchases for
            // oneself.
            var link = await _api.ShoplinkAsync(new Shoplinkwunsch(kachel?.Artikel.Produkt, empfaenger?.Id));
            _oberflaeche.Oeffne(link.Adresse);
            // The message names the recipient for gifts; errors from this block also go through
            // Melde rather than Fehler, so they clear themselves after four seconds.
            Melde(empfaenger is null
                ? Uebersetzung.Text("Der Shop ist im Browser offen. Nach dem Bezahlen wird dein Kauf hier von selbst freigeschaltet.")
                : Uebersetzung.Text("Der Shop ist im Browser offen. Nach dem Bezahlen bekommt {0} das Geschenk und eine Nachricht ins Postfach.", empfaenger.Name));
        }
        catch (ApiException ex) { Melde(ex.Message); }
    }

    /// <summary>Was der Kunde selbst trägt.</summary>
    public Schmuck Eigenschmuck => Privatshop?.Traegt ?? Schmuck.Keiner;

    /// <summary>Die Krone für den eigenen Kopf, ohne getragenen Schmuck.</summary>
    public Schmuck Eigenkrone => new(0, 0, 0, Eigenschmuck.AnfangSeit);

    /// <summary>Das Guthaben des Privatkontos, in Euro zusammengerechnet.</summary>
    public string Guthabentext => Privatshop is { } stand
        ? Uebersetzung.Text("Auf deinem Privatkonto: {0}",
            Steuerregeln.Betragstext(stand.GuthabenCents + Waehrung.InEuro(stand.GuthabenAtsCents, true), false)) : "";

    /// <summary>Die Rahmen.</summary>
    public IReadOnlyList<Schmuckkachel> Rahmenkacheln => _schmuckkacheln.Where(kachel => kachel.Stueck.Art == Schmuckart.Rahmen).ToList();

    /// <summary>Die Effekte.</summary>
    public IReadOnlyList<Schmuckkachel> Effektkacheln => _schmuckkacheln.Where(kachel => kachel.Stueck.Art == Schmuckart.Effekt).ToList();

    /// <summary>Die Titel.</summary>
    public IReadOnlyList<Schmuckkachel> Titelkacheln => _schmuckkacheln.Where(kachel => kachel.Stueck.Art == Schmuckart.Titel).ToList();

    /// <summary>Ob die ganze Sammlung gezeigt wird.</summary>
    public bool FiltertAlles { get => Schmuckfilter == Schmuckfilter.Alles; set { if (value) Schmuckfilter = Schmuckfilter.Alles; } }

    /// <summary>Ob nur der Besitz bleibt.</summary>
    public bool FiltertMeins { get => Schmuckfilter == Schmuckfilter.Meins; set { if (value) Schmuckfilter = Schmuckfilter.Meins; } }

    /// <summary>Ob nur das bleibt, was noch fehlt.</summary>
    public bool FiltertOffen { get => Schmuckfilter == Schmuckfilter.Offen; set { if (value) Schmuckfilter = Schmuckfilter.Offen; } }

    /// <summary>Die gefilterte Liste.</summary>
    public IReadOnlyList<Schmuckkachel> Schmucksammlung => Schmuckfilter switch
    {
        Schmuckfilter.Meins => _schmuckkacheln.Where(kachel => kachel.Besitz is not null).ToList(),
        Schmuckfilter.Offen => _schmuckkacheln.Where(kachel => kachel.Besitz is null).ToList(),
        _ => _schmuckkacheln
    };

    /// <summary>Der Hinweis, falls die gewählte Ansicht leer ist.</summary>
    public string Schmuckleertext => Schmucksammlung.Count > 0 ? ""
        : Schmuckfilter == Schmuckfilter.Meins ? Uebersetzung.Text("Du hast noch keinen Schmuck.") : Uebersetzung.Text("Du hast schon alles.");

    /// <summary>Der Stand über der Sammlung.</summary>
    public string Schmuckzahl => Uebersetzung.Text("{0} von {1}", _schmuckkacheln.Count(kachel => kachel.Besitz is not null), _schmuckkacheln.Count);

    /// <summary>
    /// Fetches the private shop state with jewelry and balance; on an ApiException the previous
    /// Privatshop is kept.
    /// </summary>
    private async Task LadePrivatshopAsync()
    {
        try
        {
            var stand = await _api.PrivatshopAsync();
            Privatshop = stand;
        }
        catch (ApiException) { }
    }

    /// <summary>
    /// Buying with euros goes through KaufeSchmuckAsync, which asks for confirmation first.
    /// </summary>
    [RelayCommand]
    private Task SchmuckMitEuroAsync(Schmuckkachel kachel) => KaufeSchmuckAsync(kachel);

    /// <summary>
    /// Wearing sends the piece's kind and its own value; a null tile does nothing.
    /// </summary>
    [RelayCommand]
    private Task SchmuckTragenAsync(Schmuckkachel kachel) => kachel is null
        ? Task.CompletedTask : TrageSchmuckAsync(kachel.Stueck.Art, kachel.Stueck.Wert);

    /// <summary>
    /// Taking off sends the value 0 for the piece's kind instead of the piece's own value.
    /// </summary>
    [RelayCommand]
    private Task SchmuckAblegenAsync(Schmuckkachel kachel) => kachel is null
        ? Task.CompletedTask : TrageSchmuckAsync(kachel.Stueck.Art, 0);

    /// <summary>
    /// The server answers with the full private shop state, which replaces Privatshop so the worn
    /// jewelry and tiles refresh together.
    /// </summary>
    private async Task TrageSchmuckAsync(Schmuckart art, int wert)
    {
        try
        {
            var stand = await _api.SchmuckTragenAsync(new Schmucktragen(art, wert));
            Privatshop = stand;
        }
        catch (ApiException ex) { Melde(ex.Message); }
    }

    /// <summary>
    /// Buys a piece from the private account after the user confirms the name, description,
    /// purchase note and price.
    /// </summary>
    private async Task KaufeSchmuckAsync(Schmuckkachel kachel)
    {
        if (kachel is null) return;
        var stueck = kachel.Stueck;
        var preis = stueck.Preistext;
        var zustimmung = await _oberflaeche.FrageZustimmungAsync(
            Uebersetzung.Text("{0} kaufen", stueck.Name),
            Uebersetzung.Text("{0} {1}\n\nPreis: {2}, vom Privatkonto. Es gilt in beiden Spielen.", stueck.Beschreibung, Schmuckregeln.Kaufhinweis, preis),
            Uebersetzung.Text("Ich kaufe {0} für {1}.", stueck.Name, preis));
        // Cancelling the confirmation ends the purchase before any request is sent.
        if (zustimmung is null) return;
        Fehler = "";
        try
        {
            // The answer replaces Privatshop, so ownership, the collection count and the balance
            // text are read again from the new state.
            var stand = await _api.SchmuckKaufenAsync(new Schmuckkauf(stueck.Art, stueck.Wert, false));
            Privatshop = stand;
            Melde(Uebersetzung.Text("{0} ist gekauft.", stueck.Name));
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>Der Stand kurz, für die Kachel.</summary>
    public string Handykurz => Handystand switch
    {
        { Gekauft: true } => Uebersetzung.Text("Gekauft"),
        { InProbezeit: true } => Uebersetzung.Text("Probezeit"),
        null => Uebersetzung.Text("Wird geladen"),
        _ => Uebersetzung.Text("Nicht gekauft")
    };

    /// <summary>Ob der Kunde die App überhaupt sehen kann.</summary>
    public bool HandyFreigegeben => Handystand is { Freigegeben: true };

    /// <summary>Ob noch nichts gebaut ist, die Kachel aber gezeigt wird.</summary>
    public bool HandyKommtBald => Handystand is { Freigegeben: false };

    /// <summary>Der Stand in Worten.</summary>
    public string Handystatustext => Handystand switch
    {
        null => Uebersetzung.Text("Wird geladen"),
        { Gekauft: true } => Uebersetzung.Text("Gekauft, dauerhaft freigeschaltet"),
        { InProbezeit: true } when Handystand.ProbetageUebrig == 1 => Uebersetzung.Text("Probezeit, noch 1 Tag"),
        { InProbezeit: true } => Uebersetzung.Text("Probezeit, noch {0} Tage", Handystand.ProbetageUebrig),
        { ProbeBisAm: not null } => Uebersetzung.Text("Probezeit abgelaufen"),
        _ => Uebersetzung.Text("Noch nicht verbunden, die ersten {0} Tage sind kostenlos", Handyregeln.ProbezeitTage)
    };

    /// <summary>Welches Handy zuletzt mit der App sprach.</summary>
    public string Handygeraettext => Handystand is not { HatHandy: true } ? Uebersetzung.Text("Kein Handy verbunden")
        : Uebersetzung.Text("Verbunden mit {0}", Handystand.Geraet);

    /// <summary>Ob der Kaufknopf für das Handy noch da ist. Wer gekauft hat, braucht ihn nicht mehr.</summary>
    public bool ZeigeHandyKaufen => Handystand is { Gekauft: false };
}
