/*
 * Admin view model that lists bot-suspicion cards and shows one account in detail. LadeAsync
 * fetches the suspects through the ApiClient into _alle. Zeige then derives the counts and the
 * filtered, score-sorted Karten from that list, and changing Filter reruns Zeige. Opening a card
 * loads the account into Konto, which drives the detail properties. Decisions go through
 * EntscheideAsync, which sends the call and then reloads both the list and the detail; messages
 * and errors leave through the two injected callbacks.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels;

public sealed partial class Botteil : ObservableObject
{
    private readonly ApiClient _api;
    /// <summary>
    /// Called on every read of Sichtbar and DarfEntscheiden, so the role at that moment counts, not
    /// the role at construction.
    /// </summary>
    private readonly Func<Systemrolle> _rolle;
    private readonly Action<string> _melde;
    private readonly Action<string> _fehler;
    /// <summary>
    /// Every loaded card, unfiltered; Karten is only a view rebuilt from this by Zeige.
    /// </summary>
    private IReadOnlyList<Botkarte> _alle = Array.Empty<Botkarte>();

    public ObservableCollection<Botkarte> Karten { get; } = new();

    public Botteil(ApiClient api, Func<Systemrolle> rolle, Action<string> melde, Action<string> fehler)
    {
        _api    = api;
        _rolle  = rolle;
        _melde  = melde;
        _fehler = fehler;
    }

    public bool Sichtbar => Botregeln.DarfSehen(_rolle());
    public bool DarfEntscheiden => Botregeln.DarfSehen(_rolle());

    public string Phasentext => "Phase Messen: Verdacht wird nur angezeigt, nichts passiert automatisch.";

    public IReadOnlyList<Botfilterchip> Filterchips => new[]
    {
        new Botfilterchip(Botfilter.Offen, "Offen", Filter == Botfilter.Offen),
        new Botfilterchip(Botfilter.Erledigt, "Erledigt", Filter == Botfilter.Erledigt),
    };

    public string Leertext => Filter == Botfilter.Offen
        ? "Hier ist nichts. Kein offener Verdacht."
        : "Hier ist nichts.";

    public bool ZeigeGesperrt => Konto?.Gesperrt == true;
    public string Punktetext => (Konto?.Punkte ?? 0) + " von 100";
    /// <summary>
    /// Points scaled to 0..1 for a bar, e.g. 45 points gives 0.45 and 130 is clamped to 1.
    /// </summary>
    public double Anteil => Math.Clamp((Konto?.Punkte ?? 0) / 100d, 0d, 1d);
    /// <summary>
    /// Bands: 60 and up is Stark, 30 to 59 Auffaellig, below 30 Leicht, so exactly one is true;
    /// without Konto the points count as 0, which is Leicht.
    /// </summary>
    public bool Stark => (Konto?.Punkte ?? 0) >= 60;
    public bool Auffaellig => !Stark && (Konto?.Punkte ?? 0) >= 30;
    public bool Leicht => (Konto?.Punkte ?? 0) < 30;

    public string Bestaetigungssatz => Konto is null
        ? ""
        : Konto.Name + " wird als Bot bestätigt. Das wird im Protokoll festgehalten, es passiert nichts weiter. Verwarnen oder sperren entscheidest du danach.";

    [ObservableProperty] private int _offen;
    [ObservableProperty] private int _erledigt;
    [ObservableProperty] private bool _leer;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Filterchips), nameof(Leertext))] private Botfilter _filter;
    /// <summary>
    /// Every computed property that reads Konto must be listed here, or the UI keeps showing the
    /// previous account's values.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeDetail), nameof(HatFahrten), nameof(HatGeraete), nameof(Detailzeile), nameof(Detailgruende), nameof(KannEntscheiden), nameof(ZeigeGesperrt), nameof(Punktetext), nameof(Anteil), nameof(Stark), nameof(Auffaellig), nameof(Leicht), nameof(Bestaetigungssatz))] private Botkonto? _konto;
    [ObservableProperty] private bool _frageBestaetigt;
    [ObservableProperty] private Botkarte? _gewaehlt;

    public bool ZeigeDetail => Konto != null;
    public bool HatFahrten => Konto?.Fahrten?.Count > 0;
    public bool HatGeraete => Konto?.Geraete?.Count > 0;
    public string Detailzeile => Konto is null ? "" : Konto.Kopfzeile + " · " + Konto.Standtext;
    public string Detailgruende => Konto?.Gruende is { Count: > 0 } gruende
        ? string.Join(", ", gruende)
        : "Keine Gründe, es liegt nichts vor.";
    public bool KannEntscheiden => DarfEntscheiden && Konto?.Stand == Botstand.Offen;

    public async Task LadeAsync()
    {
        // Both come from the role callback, which raises no change events, so they are announced
        // by hand on each load.
        OnPropertyChanged(nameof(Sichtbar));
        OnPropertyChanged(nameof(DarfEntscheiden));
        if (!Sichtbar)
        {
            // Without permission the API is not called and the list and counts drop to empty.
            _alle = Array.Empty<Botkarte>();
            Zeige();
            return;
        }
        try
        {
            var ergebnis = await _api.AdminBotVerdachtAsync();
            _alle = ergebnis.Select(zeile => new Botkarte(zeile)).ToList();
            Zeige();
        }
        catch (ApiException e)
        {
            // On failure _alle and Karten keep their previous contents.
            _fehler(e.Message);
        }
    }

    private void Zeige()
    {
        // Counted over all cards regardless of filter; a card with both flags false appears in
        // neither count nor list.
        Offen = _alle.Count(karte => karte.IstOffen);
        Erledigt = _alle.Count(karte => karte.IstErledigt);
        var sichtbar = Filter == Botfilter.Offen
            ? _alle.Where(karte => karte.IstOffen)
            : _alle.Where(karte => karte.IstErledigt);
        Karten.Clear();
        // Highest score first, e.g. cards with 80, 35 and 60 points show as 80, 60, 35.
        foreach (var karte in sichtbar.OrderByDescending(karte => karte.Punkte))
        {
            Karten.Add(karte);
        }
        Leer = Karten.Count == 0;
    }

    /// <summary>
    /// Generated hook, so picking a chip rebuilds the list at once.
    /// </summary>
    partial void OnFilterChanged(Botfilter value) => Zeige();

    [RelayCommand]
    private void WaehleFilter(Botfilterchip? chip)
    {
        if (chip != null)
        {
            Filter = chip.Filter;
        }
    }

    [RelayCommand]
    private async Task OeffneAsync(Botkarte? karte)
    {
        if (karte == null) return;
        await OeffneKontoAsync(karte.UserId, karte);
    }

    public async Task OeffneKontoAsync(int userId, Botkarte? karte = null)
    {
        if (!Sichtbar) return;
        try
        {
            Konto = await _api.AdminBotKontoAsync(userId);
            // When opened by id alone, the card is looked up in the loaded list and stays null if
            // it is not there.
            Gewaehlt = karte ?? _alle.FirstOrDefault(andere => andere.UserId == userId);
        }
        catch (ApiException e)
        {
            _fehler(e.Message);
        }
    }

    [RelayCommand]
    private void SchliesseDetail()
    {
        // Resets the prompt so it does not reappear for the next account.
        FrageBestaetigt = false;
        Konto = null;
        Gewaehlt = null;
    }

    [RelayCommand]
    private Task MarkiereInOrdnungAsync()
    {
        return EntscheideAsync(_api.AdminBotInOrdnungAsync, "Als in Ordnung markiert. Es passiert nichts weiter.");
    }

    [RelayCommand]
    private void FrageBestaetigen()
    {
        if (KannEntscheiden)
        {
            FrageBestaetigt = true;
        }
    }

    [RelayCommand]
    private void VerwirfBestaetigung() => FrageBestaetigt = false;

    [RelayCommand]
    private Task BestaetigeAsync()
    {
        // Closed before the call, so the prompt also closes when the call fails.
        FrageBestaetigt = false;
        return EntscheideAsync(_api.AdminBotBestaetigtAsync, "Als Bot bestätigt. Verwarnen oder sperren geht hier im Detail.");
    }

    private async Task EntscheideAsync(Func<int, CancellationToken, Task> aufruf, string text)
    {
        // Local copy keeps the user id fixed while the awaits below replace Konto.
        var konto = Konto;
        if (konto is null || !KannEntscheiden) return;
        // Empty strings clear earlier messages before the new attempt.
        _fehler("");
        _melde("");
        try
        {
            await aufruf(konto.UserId, CancellationToken.None);
            _melde(text);
            // Reloading list and detail shows the new state; once Stand is no longer Offen,
            // KannEntscheiden turns false and blocks a second decision.
            await LadeAsync();
            await OeffneKontoAsync(konto.UserId);
        }
        catch (ApiException e)
        {
            _fehler(e.Message);
        }
    }
}
