/*
 * Handles admin review of name and logo requests: loading them from the API, sorting them into
 * tabs, showing a per-request history, and accepting, rejecting or undoing decisions.
 * LadeAntraegeAsync keeps the full set in _alleAntraege. FuelleAntraege then derives the visible
 * list, the tab chips with counts and the selection from it, using Antragsreiter as the current
 * tab. Rejection takes two steps: FrageAblehnung stores the target in AbzulehnenderAntrag, the
 * reason collects in Antragsgrund, and LehneAbAsync sends it. Each successful decision or undo
 * reloads the requests and then calls HoleEingangAsync.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    public ObservableCollection<Namensantrag> Antraegeliste { get; } = new();

    public ObservableCollection<Antragsreiterchip> Antragsreiterliste { get; } = new();

    public ObservableCollection<Namensantrag> Antragsverlauf { get; } = new();

    /// <summary>
    /// Both deciding and undoing check this, and without it their commands return silently.
    /// </summary>
    public bool DarfEntscheiden => Antragsregeln.DarfEntscheiden(Rolle);

    public bool IstAntraegeOffen => Antragsreiter == Antragsreiter.Offen;
    public bool IstAntraegeErledigt => Antragsreiter == Antragsreiter.Erledigt;
    public string AntraegeLeertext => Antragsreiter switch
    {
        Antragsreiter.Offen => "Keine offenen Anträge.",
        Antragsreiter.Erledigt => "Noch nichts entschieden.",
        _ => "Hier ist nichts.",
    };

    [RelayCommand]
    private void WaehleAntragsreiter(Antragsreiter reiter) => Antragsreiter = reiter;

    public bool HatGewaehltenAntrag => GewaehlterAntrag is not null;
    public bool KeinAntragGewaehlt => GewaehlterAntrag is null;
    public bool ZeigeAblehnung => AbzulehnenderAntrag is not null;

    [RelayCommand]
    private async Task LadeAntraegeAsync()
    {
        Fehler = "";
        try
        {
            var antraege = await _api.AdminAntraegeAsync(false);
            _alleAntraege = antraege.ToList();
            // Only reached on success. On an ApiException the previous lists stay as they were and
            // only Fehler is set.
            FuelleAntraege();
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }

    private void FuelleAntraege()
    {
        // Remembered before the list is rebuilt, with 0 standing for no selection.
        var gewaehlt = GewaehlterAntrag?.Id ?? 0;
        var offen = _alleAntraege.Where(antrag => antrag.IstOffen).ToList();
        Antraegeliste.Clear();
        foreach (var antrag in _alleAntraege.Where(GehoertInReiter))
        {
            Antraegeliste.Add(antrag);
        }
        AntraegeLeer = Antraegeliste.Count == 0;

        Antragsreiterliste.Clear();
        // Each chip label is the name plus a count. For example, with 10 requests of which 4 are
        // open and 3 of those are usernames, the labels read "Offen 4", "Benutzernamen 3" and
        // "Erledigt 6". Every count except Erledigt covers open requests only.
        foreach (var (reiter, name, zahl) in new[]
                 {
                     (Antragsreiter.Offen, "Offen", offen.Count),
                     (Antragsreiter.Benutzernamen, "Benutzernamen", offen.Count(antrag => antrag.Art == Antragsart.Benutzername)),
                     (Antragsreiter.Speditionsnamen, "Speditionsnamen", offen.Count(antrag => antrag.Art == Antragsart.Firmenname)),
                     (Antragsreiter.Logos, "Logos", offen.Count(antrag => antrag.IstLogo)),
                     (Antragsreiter.Erledigt, "Erledigt", _alleAntraege.Count - offen.Count),
                 })
        {
            Antragsreiterliste.Add(new Antragsreiterchip(reiter, $"{name} {zahl}", reiter == Antragsreiter));
        }

        // Keeps the same request selected if it is still in the current tab. Otherwise it falls
        // back to the first entry, or to null when the tab is empty.
        GewaehlterAntrag = Antraegeliste.FirstOrDefault(antrag => antrag.Id == gewaehlt)
                           ?? Antraegeliste.FirstOrDefault();
    }

    /// <summary>
    /// The fallback branch covers Offen and matches any open request, of every kind.
    /// </summary>
    private bool GehoertInReiter(Namensantrag antrag) => Antragsreiter switch
    {
        Antragsreiter.Erledigt => !antrag.IstOffen,
        Antragsreiter.Benutzernamen => antrag.IstOffen && antrag.Art == Antragsart.Benutzername,
        Antragsreiter.Speditionsnamen => antrag.IstOffen && antrag.Art == Antragsart.Firmenname,
        Antragsreiter.Logos => antrag.IstOffen && antrag.IstLogo,
        _ => antrag.IstOffen,
    };

    private async Task LadeAntragsverlaufAsync(Namensantrag antrag)
    {
        // Marks which request the history is loading for. After the await, the result is dropped
        // if a later call has changed the marker, so a slow reply cannot fill in the history of a
        // request no longer asked for.
        _verlaufFuer = antrag.Id;
        Antragsverlauf.Clear();
        // Reset while loading so the empty state does not show before the reply arrives.
        AntragsverlaufLeer = false;
        try
        {
            var verlauf = await _api.AdminAntragsverlaufAsync(antrag.Id);
            if (_verlaufFuer != antrag.Id)
            {
                return;
            }
            foreach (var frueher in verlauf)
            {
                Antragsverlauf.Add(frueher);
            }
            AntragsverlaufLeer = Antragsverlauf.Count == 0;
        }
        catch (ApiException ex)
        {
            // On failure the marker goes back to 0 and the history stays empty.
            _verlaufFuer = 0;
            Fehler = ex.Message;
        }
    }

    [RelayCommand]
    private Task NimmAnAsync(Namensantrag antrag) => EntscheideAsync(antrag, true, "");

    [RelayCommand]
    private void FrageAblehnung(Namensantrag antrag)
    {
        Antragsgrund = "";
        // The reason is reset first so an earlier rejection's text does not carry over. Setting
        // the target makes ZeigeAblehnung true.
        AbzulehnenderAntrag = antrag;
    }

    [RelayCommand]
    private void VerwirfAblehnung() => AbzulehnenderAntrag = null;

    [RelayCommand]
    private void WaehleAblehnungsgrund(string? grund) => Antragsgrund = grund ?? "";

    /// <summary>
    /// Uses the request stored by FrageAblehnung. If none is stored, EntscheideAsync returns at
    /// once.
    /// </summary>
    [RelayCommand]
    private Task LehneAbAsync() => EntscheideAsync(AbzulehnenderAntrag, false, Antragsgrund);

    [RelayCommand]
    private async Task OeffneAntragstellerAsync(Namensantrag? antrag)
    {
        if (antrag is null)
        {
            return;
        }
        // Switches to the driver area before loading that user's profile by UserId.
        Bereich = Adminbereich.Fahrer;
        await HoleSteckbriefAsync(antrag.UserId);
    }

    [RelayCommand]
    private async Task NimmAntragZurueckAsync(Namensantrag? antrag)
    {
        if (antrag is null || !DarfEntscheiden || !antrag.KannRueckgaengig)
        {
            // Ohne Erlaubnis oder ohne Sinn tut der Knopf nichts.
            return;
        }
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.AdminAntragRueckgaengigAsync(antrag.Id);
            Meldung = "Wieder offen.";
            await LadeAntraegeAsync();
            await HoleEingangAsync();
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }

    /// Beide Entscheidungen laufen hier.
    private async Task EntscheideAsync(Namensantrag? antrag, bool annehmen, string grund)
    {
        if (antrag is null || !DarfEntscheiden)
        {
            return;
        }
        Fehler = "";
        Meldung = "";
        // GrundTaugt also receives the accept flag, so the reason check can depend on the kind of
        // decision. When it fails, nothing is sent.
        if (!Antragsregeln.GrundTaugt(annehmen, grund))
        {
            Fehler = "Zum Ablehnen gehört ein Grund. Drei bis dreihundert Zeichen.";
            return;
        }
        try
        {
            await _api.AdminAntragEntscheidenAsync(
                antrag.Id,
                new Antragsentscheidung(annehmen, grund.Trim()));
            Antragsgrund = "";
            AbzulehnenderAntrag = null;
            // The confirmation names the logo's owner, the academy image, or the cleaned-up new
            // name, checked in that order.
            var wen = antrag.IstLogo
                ? $"Logo von {antrag.AlterName}"
                : antrag.IstAcademy
                    ? "Academy-Bild"
                    : Antragsregeln.Bereinigt(antrag.NeuerName);
            Meldung = annehmen
                ? $"Angenommen: {wen}. Gilt sofort, {antrag.Antragsteller} bekommt eine Nachricht."
                : $"Abgelehnt: {wen}. {antrag.Antragsteller} bekommt den Grund.";
            // The confirmation is set before reloading. If a reload throws, Fehler is set and the
            // confirmation stays.
            await LadeAntraegeAsync();
            await HoleEingangAsync();
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }
}
