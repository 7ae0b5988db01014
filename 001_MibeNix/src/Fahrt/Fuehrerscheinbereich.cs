/*
 * Loads the driver's licences from IDashboardquelle and derives counts and summary texts from
 * them. LadeAsync and a successful VerlaengereAsync both go through Uebernimm, which rebuilds
 * Scheine. Each row is built with a reference back to this section. A failed renewal sets Fehler
 * and resets the row's Fragt flag. A successful renewal raises Verlaengert.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.Fahrt;

/// <summary>Die Führerscheine auf dem Dashboard: welche es gibt, wie viele
/// gültig sind, und welche abgelaufen sind.</summary>
public sealed partial class Fuehrerscheinbereich : ObservableObject
{
    private readonly IDashboardquelle _quelle;

    public Fuehrerscheinbereich(IDashboardquelle quelle)
    {
        _quelle = quelle;
        Scheine = new ObservableCollection<Fuehrerscheinzeile>();
        _fehler = "";
    }

    public ObservableCollection<Fuehrerscheinzeile> Scheine { get; }
    public bool Zeige => Scheine.Count > 0;

    /// <summary>Ein Führerschein wurde verlängert.</summary>
    public event System.Action? Verlaengert;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatFehler))]
    private string _fehler;

    public bool HatFehler => Fehler.Length > 0;

    /// <summary>
    /// This is recounted on every read; nothing caches it.
    /// </summary>
    public int Abgelaufen => Scheine.Count(zeile => zeile.Schein.Abgelaufen);
    /// <summary>
    /// Shows valid licences over all licences, e.g. three licences with one expired gives "2/3".
    /// </summary>
    public string Zaehlertext => $"{Scheine.Count - Abgelaufen}/{Scheine.Count}";

    /// <summary>
    /// The names of expired licences are joined with the translated " und ", e.g. two expired gives
    /// "A und B".
    /// </summary>
    public string Uebersichtstext => Scheine.Count == 0
        ? Uebersetzung.Text("Noch kein Führerschein")
        : Abgelaufen > 0
            ? Uebersetzung.Text("Führerschein {0} abgelaufen",
                string.Join(Uebersetzung.Text(" und "), Scheine
                    .Where(zeile => zeile.Schein.Abgelaufen)
                    .Select(zeile => zeile.Schein.Spiel)))
            : Uebersetzung.Text("Alle Führerscheine gültig");

    public string Uebersichtshinweis =>
        Abgelaufen > 0
            ? Uebersetzung.Text("Ohne gültigen Führerschein gibt es keine Aufträge.")
            : Uebersetzung.Text("Verlängern kannst du unter Papiere und LKW.");

    public async Task LadeAsync()
    {
        var stand = await _quelle.FuehrerscheinAsync();
        Uebernimm(stand);
    }

    private void Uebernimm(Fuehrerscheinstand? stand)
    {
        // A null stand leaves the list empty, so Zeige is false and the summary reads "Noch kein
        // Führerschein".
        Scheine.Clear();
        foreach (var schein in stand?.Scheine ?? [])
            Scheine.Add(new Fuehrerscheinzeile(this, schein));
        // These properties are computed from Scheine, and changes to the collection do not notify
        // them, so each one is raised by hand.
        OnPropertyChanged(nameof(Zeige));
        OnPropertyChanged(nameof(Abgelaufen));
        OnPropertyChanged(nameof(Zaehlertext));
        OnPropertyChanged(nameof(Uebersichtstext));
        OnPropertyChanged(nameof(Uebersichtshinweis));
    }

    public async Task VerlaengereAsync(Fuehrerscheinzeile zeile)
    {
        // The old message is cleared first so that HatFehler is false while the request runs.
        Fehler = "";
        var (stand, fehler) = await _quelle.FuehrerscheinVerlaengernAsync(zeile.Schein.Spiel);
        if (stand is not null)
        {
            Uebernimm(stand);
            // Listeners are notified only after the list already shows the new state.
            Verlaengert?.Invoke();
        }
        else
        {
            zeile.Fragt = false;
            // A null error becomes "", because HatFehler reads Fehler.Length.
            Fehler = fehler ?? "";
        }
    }
}
