using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Profil;

/// <summary>
/// Geschenk: Empfaenger von Hand waehlen. Der Spieler tippt den Namen, die Suche zeigt
/// die passenden Treffer. Gewaehlt wird, was der Spieler in der Liste anklickt.
/// </summary>
public partial class Geschenkfenster
{
    /// <summary>
    /// Sucht zu einem Textstueck die Empfaenger. Der Aufrufer haelt die Verbindung zum
    /// Server; das Fenster ruft nur auf, was der Spieler tippt.
    /// </summary>
    private readonly System.Func<string, CancellationToken, System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<Shopempfaenger>>> _suche;
    /// <summary>
    /// This is the source of the search still running. Each keystroke cancels it and creates a new
    /// one, so only results for the latest text reach the list.
    /// </summary>
    private CancellationTokenSource? _laufend;

    /// <summary>Der gewaehlte Empfaenger, oder <c>null</c> wenn nichts gewaehlt wurde.</summary>
    public Shopempfaenger? Empfaenger { get; private set; }

    /// <param name="produkt">Der Name des geschenkten Stuecks — fuer den Fenstertext.</param>
    /// <param name="suche">Die Suche: Textstueck und Abbruch rein, Treffer raus.</param>
    public Geschenkfenster(
        string produkt,
        System.Func<string, CancellationToken, System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<Shopempfaenger>>> suche)
    {
        InitializeComponent();
        _suche = suche;
        Textfeld.Text = $"Für wen ist {produkt}? Tipp die ersten Buchstaben des Namens und wähl die Person aus der Liste.";
        Hinweis.Text = "Ab 2 Buchstaben wird gesucht.";
        // Closing the window cancels a pending pause or search, so no late result is written into
        // a closed window.
        Closed += (_, _) => _laufend?.Cancel();
    }

    private async void Suchfeld_TextChanged(object sender, TextChangedEventArgs e)
    {
        _laufend?.Cancel();
        _laufend = new CancellationTokenSource();
        var token = _laufend.Token;
        // The old hits are cleared and Weiter is disabled first. Hits from an earlier text
        // therefore can never be chosen, even when the new text is too short to search.
        Trefferliste.ItemsSource = null;
        Weiterknopf.IsEnabled = false;

        if (!Shopregeln.SucheTaugt(Suchfeld.Text))
        {
            Hinweis.Text = "Ab 2 Buchstaben wird gesucht.";
            return;
        }
        try
        {
            // Kurze Pause vor dem Schicken: beim Tippen kaeme sonst eine Anfrage pro Taste.
            await System.Threading.Tasks.Task.Delay(250, token);
            var treffer = await _suche(Suchfeld.Text.Trim(), token);
            // A newer keystroke can cancel after the search has returned without throwing. Those
            // results belong to an older text and are dropped.
            if (token.IsCancellationRequested) return;
            Trefferliste.ItemsSource = treffer;
            Hinweis.Text = treffer.Count == 0 ? "Niemand gefunden. Prüf die Schreibweise." : "Klick die richtige Person an.";
        }
        catch (System.OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (MibeNix.Services.ApiException ex)
        {
            // A server error appears as the hint. The list stays empty and Weiter stays disabled.
            Hinweis.Text = ex.Message;
        }
    }

    private void Trefferliste_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        Weiterknopf.IsEnabled = Trefferliste.SelectedItem is Shopempfaenger;
    }

    private void Trefferliste_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // A double click only counts on an actual recipient. Clicking empty space without a
        // selection does nothing.
        if (Trefferliste.SelectedItem is Shopempfaenger) Weiter_Click(sender, e);
    }

    private void Weiter_Click(object sender, RoutedEventArgs e)
    {
        if (Trefferliste.SelectedItem is not Shopempfaenger ziel) return;
        Empfaenger = ziel;
        // Setting DialogResult on a modal window already ends ShowDialog. The caller reads
        // Empfaenger only when the result is true.
        DialogResult = true;
        Close();
    }

    private void Abbrechen_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
