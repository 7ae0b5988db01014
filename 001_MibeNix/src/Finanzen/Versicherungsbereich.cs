/*
 * View models for two finance panels: a paged history of transferred bookings, and an insurance
 * panel that shows each risk type, its damage cases and submitted claims. Both send requests
 * through a client scoped to a company when one is given, and through the base client otherwise.
 * The history panel tags every load with a run number so that answers arriving after a newer
 * ZeigeAsync are dropped. The insurance panel gets the same effect by comparing the target it
 * captured before the await with the current one. Every insurance action replaces the whole Stand,
 * and all derived properties are refreshed from it.
 */
namespace MibeNix.Finanzen;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Services;

/// <summary>
/// Eine einzelne Verlaufszeile: die Buchung und der Hinweis, woher sie
/// übertragen wurde.
/// </summary>
public sealed class Verlaufszeile
{
    /// <summary>
    /// Turns the transferred entry into a booking and builds the origin note from the sending
    /// studio's name.
    /// </summary>
    public Verlaufszeile(Verlaufbuchung eintrag)
    {
        Buchung = eintrag.AlsBuchung();
        Herkunft = Uebersetzung.Text("übertragen aus {0}", eintrag.VonName);
    }

    public Buchung Buchung { get; }

    /// <summary>
    /// Der Hinweis, aus welchem Spielestudio die Buchung übertragen wurde.
    /// </summary>
    public string Herkunft { get; }

    /// <summary>
    /// Der Betrag mit Vorzeichen, für die Liste schon fertig formatiert.
    /// </summary>
    public string Betragtext => $"{Buchung.Betrag:+#,##0.00;-#,##0.00;0.00} {Buchung.Zeichen}";
}

/// <summary>
/// Der Verlauf der übertragenen Buchungen eines Spiels. Die Seiten werden
/// nachträglich geladen.
/// </summary>
public sealed partial class Verlaufsbereich : ObservableObject
{
    private readonly ApiClient _api;
    private string _spiel;
    private Firmenart? _firma;
    /// <summary>
    /// Run counter: each ZeigeAsync raises it, and a page answer is only applied while its run is
    /// still current.
    /// </summary>
    private int _lauf;
    /// <summary>
    /// Id of the last loaded booking, used as the paging cursor; 0 means no page has been loaded
    /// yet.
    /// </summary>
    private int _letzte;
    private int _gesamt;

    public Verlaufsbereich(ApiClient api)
    {
        _api = api;
        _spiel = "";
        Zeilen = [];
        _mehrtext = "";
        _fehler = "";
    }

    /// <summary>
    /// With a company set, requests go through the client returned by Fuer for that company.
    /// </summary>
    private ApiClient Api => _firma is { } f ? _api.Fuer(f) : _api;

    public ObservableCollection<Verlaufszeile> Zeilen { get; }

    /// <summary>
    /// True, wenn die erste Seite geladen ist und keine Zeile vorliegt.
    /// </summary>
    public bool Leer => Geladen && Zeilen.Count == 0;

    /// <summary>
    /// Zeigt den Verlauf des Spiels. Sind Übertragungen nicht freigegeben
    /// oder ist das Spiel ungültig, wird nichts geladen.
    /// </summary>
    public async Task ZeigeAsync(string spiel, Firmenart? firma = null)
    {
        // Raising the run first invalidates any page request still in flight, because its lauf no
        // longer matches.
        int lauf = ++_lauf;
        _spiel = spiel ?? "";
        _firma = firma;
        _letzte = 0;
        _gesamt = 0;
        Zeilen.Clear();
        HatVerlauf = false;
        HatMehr = false;
        Geladen = false;
        // Laedt is cleared here so that loading more is not blocked by an outdated request; that
        // request's finally block leaves the flag alone.
        Laedt = false;
        Fehler = "";

        // The state is reset even when nothing is loaded, so Leer stays false because Geladen is
        // false.
        if (!Uebertragungsregeln.Freigegeben || !Verlaufregeln.SpielGueltig(spiel))
        {
            return;
        }
        await LadeSeiteAsync(lauf);
    }

    [RelayCommand]
    private async Task LadeMehrAsync()
    {
        // Keeps page requests from running in parallel and stops requests once the server reports
        // no further pages.
        if (Laedt || !HatMehr)
        {
            return;
        }
        await LadeSeiteAsync(_lauf);
    }

    private async Task LadeSeiteAsync(int lauf)
    {
        Laedt = true;
        try
        {
            // The first page is requested without a cursor; each later page passes the id of the
            // last row shown, e.g. 57 if the previous page ended with booking 57.
            Verlaufseite seite = await Api.UebertragenerVerlaufAsync(_spiel,
                _letzte == 0 ? null : _letzte);
            if (lauf != _lauf)
            {
                return;
            }
            foreach (Verlaufbuchung eintrag in seite.Buchungen)
            {
                Zeilen.Add(new Verlaufszeile(eintrag));
            }
            // The cursor only moves when the page actually contained bookings.
            if (seite.Buchungen.Length > 0)
            {
                _letzte = seite.Buchungen[^1].Id;
            }
            _gesamt = seite.Gesamt;
            // Example: Gesamt 450 with 200 rows shown gives rest 250, and the button reads 200 of
            // 250. Math.Max keeps rest at 0 if more rows are shown than the total.
            int rest = Math.Max(0, _gesamt - Zeilen.Count);
            HatVerlauf = _gesamt > 0;
            HatMehr = seite.HatMehr && rest > 0;
            Mehrtext = Uebersetzung.Text("Weitere {0} von {1} anzeigen",
                Math.Min(rest, 200), rest);
            Geladen = true;
            // Leer depends on Zeilen.Count, which raises no property change; Geladen only notifies
            // on its first change, so later pages need this explicit call.
            OnPropertyChanged(nameof(Leer));
        }
        catch (ApiException fehler)
        {
            // Errors from an outdated run are ignored so they cannot overwrite the current panel.
            if (lauf == _lauf)
            {
                Fehler = fehler.Message;
            }
        }
        finally
        {
            // Only the current run clears the flag, because a newer run owns it.
            if (lauf == _lauf)
            {
                Laedt = false;
            }
        }
    }

    [ObservableProperty] private bool _hatVerlauf;

    [ObservableProperty] private bool _hatMehr;

    [ObservableProperty] private string _mehrtext;

    [ObservableProperty] private bool _laedt;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Leer))] private bool _geladen;

    [ObservableProperty] private string _fehler;
}

/// <summary>
/// Die Versicherungen: jede Risikoart mit ihrer Stufe, die Schäden und die
/// eingereichten Anträge.
/// </summary>
public sealed partial class Versicherungsbereich : ObservableObject
{
    private readonly ApiClient _api;
    /// <summary>
    /// Forwarded with every insurance request; together with _firma it forms the target that
    /// answers are checked against.
    /// </summary>
    private bool _ats;
    private Firmenart? _firma;

    public Versicherungsbereich(ApiClient api)
    {
        _api = api;
        _fehler = "";
    }

    private ApiClient Api => _firma is { } f ? _api.Fuer(f) : _api;

    /// <summary>
    /// Because the whole state is replaced, every list and flag derived from it is announced
    /// together.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Bereiche), nameof(Schaeden),
        nameof(HatSchaeden), nameof(KeineSchaeden), nameof(Antraege), nameof(HatAntraege),
        nameof(Zusammenfassung), nameof(KannAlleBeantragen))]
    private Versicherungsstand? _stand;

    [ObservableProperty] private bool _laedt;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatFehler))] private string _fehler;

    public string Zusammenfassung => Stand?.Zusammenfassung ?? "";

    public bool KannAlleBeantragen => Stand?.KannAlleBeantragen ?? false;

    public bool HatFehler => Fehler.Length > 0;

    public IReadOnlyList<Versicherungsbereichszeile> Bereiche =>
        Stand?.Bereiche ?? Array.Empty<Versicherungsbereichszeile>();

    public IReadOnlyList<Schadenfall> Schaeden => Stand?.Schaeden ?? Array.Empty<Schadenfall>();

    public bool HatSchaeden => Schaeden.Count > 0;

    /// <summary>
    /// Unlike !HatSchaeden, this stays false until a state has been loaded, so the empty hint does
    /// not show before the first load.
    /// </summary>
    public bool KeineSchaeden => Stand is not null && Schaeden.Count == 0;

    public IReadOnlyList<Versicherungsantrag> Antraege =>
        Stand?.Antraege ?? Array.Empty<Versicherungsantrag>();

    public bool HatAntraege => Antraege.Count > 0;

    /// <summary>
    /// Zeigt die Versicherungen. Wechselt das Ziel, wird der alte Stand
    /// verworfen, bevor neu geladen wird.
    /// </summary>
    public Task ZeigeAsync(bool ats, Firmenart? firma = null)
    {
        // The old state is dropped only when the target changes; reloading the same target keeps
        // it visible until the new one arrives.
        if (_ats != ats || _firma != firma)
        {
            _ats = ats;
            _firma = firma;
            Stand = null;
        }
        return LadeAsync();
    }

    [RelayCommand]
    public async Task LadeAsync()
    {
        Fehler = "";
        try
        {
            // The target is captured before the await; if it changes meanwhile, the answer belongs
            // to the old target and is discarded.
            bool ats = _ats;
            Firmenart? firma = _firma;
            Versicherungsstand stand = await Api.VersicherungAsync(ats);
            if (ats != _ats || firma != _firma)
            {
                return;
            }
            Stand = stand;
        }
        catch (ApiException fehler)
        {
            Fehler = Klartext(fehler);
        }
    }

    [RelayCommand]
    private Task WechselnAsync(Tarifzeile? tarif)
    {
        // A null tariff does nothing; otherwise the tariff's type and level are requested.
        return tarif is null ? Task.CompletedTask : SchliesseAbAsync(tarif.Art, tarif.Stufe);
    }

    [RelayCommand]
    private Task BeendenAsync(Versicherungsbereichszeile? bereich)
    {
        // Ending coverage means requesting level Keine, and it is skipped when no coverage exists.
        return bereich is null || bereich.Aktuell == Versicherungsstufe.Keine
            ? Task.CompletedTask
            : SchliesseAbAsync(bereich.Art, Versicherungsstufe.Keine);
    }

    private async Task SchliesseAbAsync(Versicherungsart art, Versicherungsstufe stufe)
    {
        // Laedt guards against overlapping change requests: a second call returns without sending
        // anything.
        if (Laedt)
        {
            return;
        }
        Laedt = true;
        Fehler = "";
        try
        {
            bool ats = _ats;
            Firmenart? firma = _firma;
            Versicherungsstand? stand = await Api.VersicherungAbschliessenAsync(
                new Versicherungswunsch(ats, art, stufe));
            if (ats != _ats || firma != _firma)
            {
                return;
            }
            // The answer is nullable and is assigned as is; a null result empties every derived
            // list.
            Stand = stand;
        }
        catch (ApiException fehler)
        {
            Fehler = Klartext(fehler);
        }
        finally
        {
            // The flag is reset even when the answer was discarded for a changed target.
            Laedt = false;
        }
    }

    [RelayCommand]
    private async Task BeantragenAsync(Schadenfall? fall)
    {
        // Only cases that the current state marks as claimable are sent, identified by their type
        // and reference.
        if (fall is null || !fall.Beantragbar || Laedt)
        {
            return;
        }
        Laedt = true;
        Fehler = "";
        try
        {
            bool ats = _ats;
            Firmenart? firma = _firma;
            Versicherungsstand stand = await Api.SchadenMeldenAsync(
                new Schadenmeldung(ats, fall.Art, fall.Bezug));
            if (ats != _ats || firma != _firma)
            {
                return;
            }
            Stand = stand;
        }
        catch (ApiException fehler)
        {
            Fehler = Klartext(fehler);
        }
        finally
        {
            Laedt = false;
        }
    }

    [RelayCommand]
    private async Task AlleBeantragenAsync()
    {
        // Depends on KannAlleBeantragen from the currently loaded state, so nothing is sent before
        // a state exists.
        if (!KannAlleBeantragen || Laedt)
        {
            return;
        }
        Laedt = true;
        Fehler = "";
        try
        {
            bool ats = _ats;
            Firmenart? firma = _firma;
            Versicherungsstand stand = await Api.AlleSchaedenMeldenAsync(ats);
            if (ats != _ats || firma != _firma)
            {
                return;
            }
            Stand = stand;
        }
        catch (ApiException fehler)
        {
            Fehler = Klartext(fehler);
        }
        finally
        {
            Laedt = false;
        }
    }

    /// <summary>
    /// Bei fehlender Berechtigung ein lesbarer Hinweis, sonst die Meldung
    /// des Servers.
    /// </summary>
    private static string Klartext(ApiException fehler)
    {
        // The server code forbidden becomes a translated hint; any other code shows the server's
        // message unchanged.
        return fehler.Code == "forbidden"
            ? Uebersetzung.Text("Dafür fehlt dir die Berechtigung.")
            : fehler.Message;
    }
}
