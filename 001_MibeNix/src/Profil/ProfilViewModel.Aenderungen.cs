/*
 * Holds the profile view model's observable state and reacts to changes in it. Each field becomes
 * a generated property, and the NotifyPropertyChangedFor lists re-announce the derived properties
 * that read it, so bindings recompute them. The partial On…Changed hooks run when a value changes.
 * They start loads when the section or subsection changes, redraw the mailbox, rebuild a ticket's
 * history, reset firm exit state and save settings. The load tasks are discarded, so each hook
 * returns before its loading finishes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.ViewModels;

namespace MibeNix.Profil;

public sealed partial class ProfilViewModel : ObservableObject, ISeitenabschied, IProfilseite
{
    /// <summary>
    /// Replacing the beta tester state notifies every derived property listed here. A new property
    /// that reads this state must be added to the list, or its binding stays stale.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstBetaTester), nameof(IstBetaPausiert),
        nameof(ZeigtDiscordKnopf), nameof(ZeigtDiscordWechsel),
        nameof(ZeigtBetaBewerbung), nameof(ZeigtVoraussetzungen), nameof(AuftraegeErfuellt),
        nameof(KontoTageErfuellt), nameof(DiscordErfuellt), nameof(Auftraegetext), nameof(KontoTagetext),
        nameof(Discordtext), nameof(ZeigtBetaVoraus), nameof(ZeigtBetaFormular),
        nameof(ZeigtBetaStandtafel), nameof(ZeigtDiscordZeile), nameof(Passfeldname), nameof(Passwert))]
    private Betatesterstand? _betatesterstand;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Motivationszahl))] private string _betaMotivation = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SterneAuswahlBild), nameof(Sternetext))] private int _sterneAuswahl;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Kommentarzahl))] private string _sterneKommentar = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(DarfFahrtoverlaySehen))] private Overlaystand? _overlaystand;

    /// <summary>
    /// Replacing the private shop state also runs OnPrivatshopChanged below, which links each tile
    /// to its owned item again.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Eigenschmuck), nameof(Eigenkrone),
        nameof(Guthabentext), nameof(Schmucksammlung), nameof(Schmuckzahl), nameof(Schmuckleertext))]
    private Privatshopstand? _privatshop;

    /// <summary>Welche Stoffe der Katalog zeigt — nur angezeigt, nie aufbewahrt.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(FiltertAlles), nameof(FiltertMeins),
        nameof(FiltertOffen), nameof(Schmucksammlung), nameof(Schmuckleertext))]
    private Schmuckfilter _schmuckfilter = Schmuckfilter.Alles;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Handystatustext), nameof(Handygeraettext),
        nameof(ZeigeHandyKaufen), nameof(ZeigeHandyAbmelden), nameof(HandyFreigegeben),
        nameof(HandyKommtBald), nameof(Shopliste), nameof(Handykurz))]
    private Handystand? _handystand;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeKopplung), nameof(Kopplungsknopftext))] private string _kopplungsinhalt = "";
    [ObservableProperty] private string _kopplungscode = "";

    [ObservableProperty] private string _kopplungstext = "";

    [ObservableProperty] private string _overlaySchluesselEingabe = "";

    partial void OnAuthcodefehlerChanged(string? value)
        => OnPropertyChanged(nameof(Authcodehinweis));

    /// <summary>
    /// Any open setting is closed before the load for the new section starts. Shop starts two loads
    /// without awaiting either one: the phone state and the private shop.
    /// </summary>
    partial void OnBereichChanged(Profilbereich value)
    {
        SchliesseEinstellung();
        if (value == Profilbereich.Start)
        {
            _ = LadeBewertungAsync();
        }

        if (value == Profilbereich.Ticket)
        {
            _ = LadeTicketsAsync();
        }

        if (value == Profilbereich.Postfach)
        {
            _ = LadePostfachAsync();
        }

        if (value == Profilbereich.OpenBeta)
        {
            _ = LadeBetatesterstandAsync();
        }

        if (value == Profilbereich.Shop)
        {
            _ = LadeHandystandAsync();
        }

        if (value == Profilbereich.Shop)
        {
            _ = LadePrivatshopAsync();
        }
    }

    partial void OnTeilbereichChanged(Einstellungsbereich value)
    {
        if (value == Einstellungsbereich.IngameOverlay)
        {
            _ = LadeOverlaystandAsync();
        }

        if (value == Einstellungsbereich.Spielverbindung)
        {
            _ = LadeHandystandAsync();
        }
    }

    partial void OnOrdnerwahlChanged(string? value)
    {
        // _ebenGelesen is cleared before ZeichnePostfach draws the newly chosen folder.
        _ebenGelesen.Clear();
        ZeichnePostfach();
    }

    partial void OnNachrichtChanged(Postfachzeile? value)
    {
        // Only unread messages are marked and trigger a folder redraw. Selecting a read message or
        // nothing does neither.
        if (value is not null && value.Ungelesen)
        {
            MarkiereGelesen(value);
            ZeichneOrdner();
        }
    }

    partial void OnPostfachsucheChanged(string value) => ZeichnePostfach();

    partial void OnOffenesTicketChanged(Ticket? value)
    {
        // A pending close request is reset on every ticket switch. Switching to null also empties
        // Verlauf instead of building a history.
        SchliessenGefragt = false;
        if (value is null)
        {
            Verlauf.Clear();
        }
        else
        {
            _ = BaueVerlaufAsync(value);
        }
    }

    partial void OnFirmaChanged(Firmenart value)
    {
        // Switching firm drops any open exit dialog, its reason and the error. UebernimmFirma runs
        // only when a session user exists, but ZeigeFirmaAsync starts in either case.
        AustrittOffen = false;
        Austrittsgrund = "";
        Fehler = "";
        var user = _sitzung.User;
        if (user is not null)
        {
            UebernimmFirma(user);
        }

        _ = ZeigeFirmaAsync();
    }

    /// <summary>
    /// Each change of language or speech output starts a save right away.
    /// </summary>
    partial void OnSpracheChanged(Sprache value) => _ = SpeichereAsync();

    partial void OnSprachausgabeChanged(bool value) => _ = SpeichereAsync();

    partial void OnPrivatshopChanged(Privatshopstand? value)
    {
        // Each tile gets the first owned entry that matches both its Art and its Wert. It gets
        // null when the shop state is null or nothing matches.
        foreach (var kachel in _schmuckkacheln)
        {
            kachel.Besitz = value?.Besitz
                .FirstOrDefault(besitz => besitz.Art == kachel.Stueck.Art && besitz.Wert == kachel.Stueck.Wert);
        }
    }

    /// <summary>
    /// A null phone state marks the phone tile as not owned.
    /// </summary>
    partial void OnHandystandChanged(Handystand? value) => Handykachel.GehoertDir = value?.Gekauft ?? false;
}
