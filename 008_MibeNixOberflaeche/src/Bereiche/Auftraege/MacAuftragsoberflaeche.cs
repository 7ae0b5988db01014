/*
 * Supplies the job views for the desktop: filtered, sorted lists over a shared collection of job
 * cards; a file dialog that picks one image as proof; and slip preview and slip creation, which
 * are passed on to other classes.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using MibeNix.Auftraege;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public sealed class MacAuftragsoberflaeche : IAuftragsoberflaeche
{
    public IAuftragsliste Liste(ObservableCollection<Auftragskarte> alle, Predicate<Auftragskarte> filter) =>
        new Auftragsliste(alle, filter);

    public async Task<string?> WaehleBelegAsync()
    {
        // Without a classic desktop lifetime or a main window there is nothing to anchor the
        // dialog to, so null comes back without showing one.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime klassisch
            || klassisch.MainWindow is not { } fenster)
        {
            return null;
        }

        var dateien = await fenster.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Uebersetzung.Text("Bildschirmfoto als Beleg wählen"),
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType(Uebersetzung.Text("Bilder")) { Patterns = ["*.png", "*.jpg", "*.jpeg"] }],
        });
        // A cancelled dialog gives an empty list, and a file without a local path gives null, so
        // both end in null.
        return dateien.FirstOrDefault()?.TryGetLocalPath();
    }

    public void ZeigeZettelprobe(JobRow zeile) => AuftragszettelOverlay.Zeige(zeile);

    public object Zettel(JobRow zeile, Ablieferprotokoll? protokoll) => Frachtbrief.Erzeuge(zeile, protokoll);

    private sealed class Auftragsliste : IAuftragsliste
    {
        private readonly ObservableCollection<Auftragskarte> _alle;
        private readonly Predicate<Auftragskarte> _filter;
        private readonly ObservableCollection<Auftragskarte> _sichtbar = new();

        public Auftragsliste(ObservableCollection<Auftragskarte> alle, Predicate<Auftragskarte> filter)
        {
            _alle = alle;
            _filter = filter;
            // Every change to the shared collection triggers a full Refresh of this view.
            _alle.CollectionChanged += (_, _) => Refresh();
            Refresh();
        }

        public System.Collections.IEnumerable Eintraege => _sichtbar;
        public bool IsEmpty => _sichtbar.Count == 0;

        public void Refresh()
        {
            // Sorts paused cards first, because true sorts above false when descending, then by
            // Begonnen and Nummer, both descending.
            var sortiert = _alle.Where(karte => _filter(karte))
                .OrderByDescending(karte => karte.Pausiert)
                .ThenByDescending(karte => karte.Begonnen)
                .ThenByDescending(karte => karte.Nummer)
                .ToList();
            var behalten = sortiert.ToHashSet();
            // Removes from the back so the indexes not yet visited stay valid.
            for (var n = _sichtbar.Count - 1; n >= 0; n--)
            {
                if (!behalten.Contains(_sichtbar[n])) _sichtbar.RemoveAt(n);
            }
            // Moves and inserts in place instead of rebuilding, so bound controls get small
            // changes. Example: visible [A,B,C] and sorted [C,A]: removing B gives [A,C], slot 0
            // finds C at 1 and moves it, giving [C,A].
            for (var zielSlot = 0; zielSlot < sortiert.Count; zielSlot++)
            {
                if (zielSlot >= _sichtbar.Count || !ReferenceEquals(_sichtbar[zielSlot], sortiert[zielSlot]))
                {
                    var bestehend = _sichtbar.IndexOf(sortiert[zielSlot]);
                    if (bestehend >= 0) _sichtbar.Move(bestehend, zielSlot);
                    else _sichtbar.Insert(zielSlot, sortiert[zielSlot]);
                }
            }
        }
    }
}
