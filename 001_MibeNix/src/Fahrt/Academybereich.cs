using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Fahrt;

/// <summary>
/// Academystatus und Bewerbsantrag.
///
/// Liest Bewerb und Gewinne auf Knopfdruck neu und schickt den Antrag
/// mit dem Zeugnisbild an den Server.
/// </summary>
public sealed partial class Academybereich : ObservableObject
{
    private readonly ApiClient _api;
    private readonly Func<Task<string?>> _waehleBild;

    /// <summary>
    /// Hinweis and ZeigeAntrag are derived from Stand, so they must be announced whenever Stand
    /// changes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Hinweis), nameof(ZeigeAntrag))]
    private Academystand? _stand;

    /// <summary>Der gewählte Antrag (Spiel, Kategorie).</summary>
    [ObservableProperty] private int _antragSpiel;
    [ObservableProperty] private int _antragKategorie;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatFehler))]
    private string _fehler;

    [ObservableProperty]
    private bool _laeuft;

    /// <summary>Die Spiele des Mitglieds.</summary>
    public ObservableCollection<Academyzeile> Spiele { get; } = [];

    public IReadOnlyList<string> Spielnamen { get; } = ["ETS2", "ATS"];
    public IReadOnlyList<int> Kategorien { get; } = [1, 2, 3];

    public bool HatFehler => Fehler.Length > 0;
    public string Hinweis => Stand?.Hinweis ?? "";

    /// <summary>Den Antrag zeigt nur ein privater Stand ohne offenen Antrag.</summary>
    public bool ZeigeAntrag => Stand is { Privat: true, AntragOffen: false };

    public Academybereich(ApiClient api, Func<Task<string?>> waehleBild)
    {
        _api = api;
        _waehleBild = waehleBild;
        // Starts on the first offered category, so an untouched selection is still a valid value.
        _antragKategorie = Kategorien[0];
        // Empty, never null, so HatFehler can read Length without a check.
        _fehler = "";
    }

    /// <summary>Liest die Spiele des Mitglieds; hat es noch keine, wird einmal geprüft.</summary>
    public async Task LadeAsync()
    {
        try
        {
            var stand = await _api.AcademyAsync();
            // Noch bevor der Codedienst das erste Mal gelaufen ist, gibt es nichts
            // zu zeigen — dann wird der Bewerb einmal geprüft.
            Uebernimm(stand.HatSpiele ? stand : await _api.AcademyPruefenAsync());
        }
        catch (ApiException) { /* der Baustein bleibt leer */ }
    }

    private void Uebernimm(Academystand stand)
    {
        Stand = stand;
        // Spiele is cleared and refilled in place, so bound views keep the same collection
        // instance.
        Spiele.Clear();
        foreach (var s in stand.Spiele) Spiele.Add(s);
    }

    [RelayCommand]
    private Task Pruefen() => FuehreAusAsync(() => _api.AcademyPruefenAsync());

    [RelayCommand]
    private async Task BildSchicken()
    {
        // Der Baustein kennt keine Dateidialoge — den Dialog stellt der Aufrufer.
        var pfad = await _waehleBild();
        // A cancelled dialog (null or blank path) ends quietly without touching Fehler.
        if (string.IsNullOrWhiteSpace(pfad)) return;

        // The limit is 2 MiB, 2 * 1024 * 1024 = 2,097,152 bytes; the check happens before Laeuft
        // is set, so a too-large image never blocks other actions.
        if (new FileInfo(pfad).Length > 2 * 1024 * 1024)
        {
            Fehler = Uebersetzung.Text("Das Bild ist größer als 2 MB.");
            return;
        }
        await FuehreAusAsync(() => _api.AcademyAntragAsync(pfad, new Academyantrag(AntragSpiel, AntragKategorie)));
    }

    /// <summary>
    /// Führt eine Serveraktion aus und übernimmt ihren Stand; solange sie läuft,
    /// wird keine zweite angestoßen.
    /// </summary>
    private async Task FuehreAusAsync(Func<Task<Academystand>> aktion)
    {
        // Skipped rather than queued: a second Pruefen or BildSchicken while one runs does
        // nothing, so a slow server can't have two answers race to overwrite Stand.
        if (Laeuft) return;
        Laeuft = true;
        // Cleared first so a message from an earlier failure never stays next to a fresh result.
        Fehler = "";
        try
        {
            Uebernimm(await aktion());
        }
        catch (ApiException e) { Fehler = e.Message; }
        finally { Laeuft = false; }
    }
}
