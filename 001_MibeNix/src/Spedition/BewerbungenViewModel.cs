using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Spedition;

/// <summary>
/// Die Liste der Bewerbungen einer Spedition. Bewerbungen gehören der Spedition, nicht einer
/// Niederlassung.
///
/// Bewerbungslisten-Seite: Die Bewerbungen dieser Spedition, wie der Server sie zeigt
/// </summary>
public sealed partial class BewerbungenViewModel : ObservableObject, ISeitenabschied
{
    private readonly ApiClient _api;
    private readonly SessionState _sitzung;

    /// <summary>Das aufgeschlagene Bewerbungsblatt; leer liegt die Liste der Bewerbungen zuoberst</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeBlatt))]
    private BewerbungkarteViewModel? _gewaehlt;

    [ObservableProperty] private bool _laedt;

    /// <summary>Ist die Liste einmal angekommen, erst dann gibt es etwas zu melden</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KeineBewerbungen))]
    private bool _geladen;

    /// <summary>Beim Verlassen der Seite gibt es nichts aufzuräumen</summary>
    public void Verlasse()
    {
        _sitzung.Changed -= MeldeRechte;
    }

    /// <summary>Die Bewerbungskarten der Spedition</summary>
    public ObservableCollection<BewerbungkarteViewModel> Karten { get; } = new();

    [ObservableProperty] private string _meldung = "";
    [ObservableProperty] private string _fehler = "";

    public BewerbungenViewModel(ApiClient api, SessionState sitzung)
    {
        _api = api;
        _sitzung = sitzung;
        _sitzung.Changed += MeldeRechte;
    }

    private void MeldeRechte()
    {
        OnPropertyChanged(nameof(DarfSehen));
        OnPropertyChanged(nameof(DarfEntscheiden));
    }

    /// <summary>Der Zähler in der Leiste, das Wort dahinter läuft mit der Sprachwahl</summary>
    public string Anzahltext => Karten.Count == 1
        ? Uebersetzung.Text("1 offene Bewerbung")
        : Uebersetzung.Text("{0} offene Bewerbungen", Karten.Count);

    /// <summary>Liegt gerade ein Blatt auf?</summary>
    public bool ZeigeBlatt => Gewaehlt is not null;

    /// <summary>Schlägt das Blatt einer Bewerbung auf</summary>
    [RelayCommand]
    private void Oeffne(BewerbungkarteViewModel? karte)
    {
        if (karte is null)
        {
            return;
        }

        // Resets any pending accept or reject prompt, so reopening a card never shows a
        // confirmation left from earlier.
        karte.FragtNimm = false;
        karte.FragtLehne = false;
        Gewaehlt = karte;
        // The conversation opens on its own only for staff who may decide. Viewers without that
        // right see the sheet with the conversation closed.
        if (DarfEntscheiden)
        {
            karte.GespraechOffen = true;
        }
    }

    /// <summary>Schlägt das Blatt zu und legt die Bewerbungsliste wieder zuoberst</summary>
    [RelayCommand]
    private void Schliesse() => Gewaehlt = null;

    /// <summary>Der Gesprächsverlauf einer Bewerbung</summary>
    public Task<Bewerbungsnachricht[]> VerlaufAsync(int bewerbung) => _api.BewerbungsverlaufAsync(bewerbung);

    /// <summary>Schreibt eine Nachricht in das Gespräch und liefert den Verlauf zurück</summary>
    public Task<Bewerbungsnachricht[]> SchreibeAsync(int bewerbung, string text) =>
        _api.BewerbungSchreibenAsync(bewerbung, text);

    /// <summary>
    /// Nachschub: Ist das Gespräch dieser Bewerbung offen, wird sein Verlauf neu geladen
    /// </summary>
    public void AufNachschub(int bewerbung)
    {
        // Only cards whose conversation is open reload their history. The reload is not awaited,
        // so a push never blocks the caller.
        foreach (var karte in Karten)
        {
            if (karte.Bewerbung.Id == bewerbung && karte.GespraechOffen)
            {
                _ = karte.LadeVerlaufAsync();
            }
        }
    }

    public bool KeineBewerbungen => Geladen && Karten.Count == 0;

    public bool DarfSehen => _sitzung.Darf(Recht.BewerbungenSehen);
    public bool DarfEntscheiden => _sitzung.Darf(Recht.BewerbungenEntscheiden);

    /// <summary>Lädt die Bewerbungen</summary>
    public async Task InitializeAsync()
    {
        // Without the right to view, nothing is requested, and the list stays not loaded.
        if (!DarfSehen)
        {
            Fehler = Uebersetzung.Text("Du darfst die Bewerbungen dieser Spedition nicht sehen.");
            return;
        }

        Laedt = true;
        Fehler = "";
        try
        {
            Baue(await _api.EingegangeneBewerbungenAsync());
        }
        catch (ApiException e)
        {
            Fehler = e.Message;
        }
        finally
        {
            Laedt = false;
        }
    }

    /// <summary>
    /// Rebuilds the cards from a fresh server list and keeps only pending applications, so accepted
    /// or rejected ones vanish after a decision. If the sheet that was open still has a pending
    /// application, it is reopened on the new card for the same id.
    /// </summary>
    private void Baue(IncomingApplication[] bewerbungen)
    {
        // Ein aufgeschlagenes Blatt überlebt das Neuladen, die Karte darunter ist dann eine neue
        var offen = Gewaehlt?.Bewerbung.Id;

        Karten.Clear();
        foreach (var bewerbung in bewerbungen.Where(b => b.State == ApplicationState.Pending))
        {
            Karten.Add(new BewerbungkarteViewModel(this, bewerbung));
        }

        // Geladen is set only after a load succeeds, so KeineBewerbungen stays false while loading
        // and after a failure, and never shows an empty list by mistake.
        Geladen = true;
        OnPropertyChanged(nameof(KeineBewerbungen));
        OnPropertyChanged(nameof(Anzahltext));

        // Clears the selection first, because the old card is no longer in Karten. If the
        // application is gone, no sheet stays open over a stale card.
        Gewaehlt = null;
        var wieder = Karten.FirstOrDefault(karte => karte.Bewerbung.Id == offen);
        if (wieder is not null)
        {
            Oeffne(wieder);
        }
    }

    public async Task NimmAnAsync(BewerbungkarteViewModel karte)
    {
        if (!DarfEntscheiden)
        {
            return;
        }

        await FuehreAusAsync(
            () => _api.BewerbungAnnehmenAsync(karte.Bewerbung.Id),
            Uebersetzung.Text("{0} ist jetzt Teil der Spedition.", karte.Name));
    }

    public async Task LehneAbAsync(BewerbungkarteViewModel karte)
    {
        if (!DarfEntscheiden)
        {
            return;
        }

        await FuehreAusAsync(
            () => _api.BewerbungAblehnenAsync(karte.Bewerbung.Id),
            Uebersetzung.Text("Die Bewerbung von {0} wurde abgelehnt.", karte.Name));
    }

    /// <summary>
    /// Shared path for accept and reject. The server answers with the new list, which replaces the
    /// cards, and the success message shows only when no ApiException was thrown.
    /// </summary>
    private async Task FuehreAusAsync(Func<Task<IncomingApplication[]>> aktion, string erfolg)
    {
        Fehler = "";
        Laedt = true;
        try
        {
            Baue(await aktion());
            Melde(erfolg);
        }
        catch (ApiException e)
        {
            Fehler = e.Message;
        }
        finally
        {
            Laedt = false;
        }
    }

    private void Melde(string text)
    {
        Meldung = text;
        _ = LeereMeldungAsync(text);
    }

    /// <summary>
    /// Clears the message after four seconds, but only if it has not been replaced in the meantime.
    /// A newer message keeps its own full four seconds.
    /// </summary>
    private async Task LeereMeldungAsync(string text)
    {
        await Task.Delay(TimeSpan.FromSeconds(4));
        if (Meldung == text)
        {
            Meldung = "";
        }
    }
}
