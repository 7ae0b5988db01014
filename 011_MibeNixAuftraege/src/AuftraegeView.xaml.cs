/*
 * Code-behind for the orders view and the orders UI service. Clicking a receipt thumbnail opens
 * the image in a viewer. Liste puts a filter, sorting and grouping on the collection's default
 * view and hands it out through a small wrapper. The service also picks a receipt image through a
 * file dialog and shows or builds the order slip.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using MibeNix.Bausteine;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Auftraege;

/// <summary>Zeigt die Aufträge</summary>
public partial class AuftraegeView : UserControl
{
    public AuftraegeView()
    {
        InitializeComponent();
    }

    private void AufBelegGeklickt(object sender, MouseButtonEventArgs e)
    {
        // Only elements whose DataContext is a Belegbild react; other clicks stay unhandled.
        if (sender is not FrameworkElement { DataContext: Belegbild bild })
            return;

        Bildschau.Zeige(bild.Pfad, Window.GetWindow(this));
        // Marking the click handled stops it bubbling further up the element tree.
        e.Handled = true;
    }
}

/// <summary>Die Oberfläche für die Aufträge: Liste, Belegwahl und Auftragszettel</summary>
public sealed class Auftragsoberflaeche : IAuftragsoberflaeche
{
    /// <summary>Pausierte Aufträge zuerst, danach die zuletzt begonnenen und die höchsten Nummern</summary>
    public IAuftragsliste Liste(System.Collections.ObjectModel.ObservableCollection<Auftragskarte> alle, Predicate<Auftragskarte> filter)
    {
        // The default view is shared by every binding to this collection, so the filter and
        // sorting set here apply there too.
        System.ComponentModel.ICollectionView ansicht = CollectionViewSource.GetDefaultView(alle);
        ansicht.Filter = obj => obj is Auftragskarte karte && filter(karte);
        // Descending on a bool puts true first: paused cards come before running ones, then the
        // latest Begonnen, then the highest Nummer.
        ansicht.SortDescriptions.Add(new SortDescription("Pausiert", ListSortDirection.Descending));
        ansicht.SortDescriptions.Add(new SortDescription("Begonnen", ListSortDirection.Descending));
        ansicht.SortDescriptions.Add(new SortDescription("Nummer", ListSortDirection.Descending));
        ansicht.GroupDescriptions.Add(new PropertyGroupDescription("Pausiert"));
        return new Auftragsliste(ansicht);
    }

    /// <summary>Ein Bildschirmfoto als Beleg: eine Rechnung oder eine Lade- und Entladebestätigung.</summary>
    public Task<string?> WaehleBelegAsync()
    {
        OpenFileDialog dialog = new()
        {
            Title = "Bildschirmfoto als Beleg wählen",
            Filter = "Bilder|*.png;*.jpg;*.jpeg",
            CheckFileExists = true
        };
        // ShowDialog blocks and returns bool?, so both false and null give null.
        return Task.FromResult(dialog.ShowDialog() == true ? dialog.FileName : null);
    }

    /// <summary>Zeigt den Auftragszettel als Probe</summary>
    public void ZeigeZettelprobe(JobRow zeile)
    {
        // With no game window function, the overlay centres itself in the work area.
        AuftragszettelOverlay.Zeige(zeile, null);
    }

    /// <summary>Das Zettelblatt des Auftrags, auf Wunsch mit Ablieferprotokoll</summary>
    public object Zettel(JobRow zeile, Ablieferprotokoll? protokoll) => JobSlip.Erzeuge(zeile, protokoll);

    private sealed class Auftragsliste(ICollectionView ansicht) : IAuftragsliste
    {
        public System.Collections.IEnumerable Eintraege => ansicht;
        public bool IsEmpty => ansicht.IsEmpty;

        /// <summary>
        /// Refresh re-runs the filter and sorting, which is needed whenever the inputs to the
        /// predicate change.
        /// </summary>
        public void Refresh() => ansicht.Refresh();
    }
}
