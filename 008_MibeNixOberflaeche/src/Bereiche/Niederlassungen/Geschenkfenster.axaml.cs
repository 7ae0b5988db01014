/*
 * Asks which recipient a product is for. Text typed into Suchfeld is passed, after a 250 ms pause,
 * to the search function given to the constructor, and the hits fill Trefferliste. Each keystroke
 * cancels the pending search through the shared _laufend source, so only results for the latest
 * text are shown. Selecting a hit enables Weiterknopf, and a double tap or AufWeiter closes the
 * window with that Shopempfaenger, while AufAbbrechen closes with null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Services;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>
/// Kleines Fenster: für wen ist das Geschenk? Wer was sucht, tippt ein bisschen und
/// bekommt einen Vorschlag zum Anklicken. Geschlossen mit dem gewählten
/// Empfänger, sonst mit nichts.
/// </summary>
public partial class Geschenkfenster : Window
{
    private readonly Func<string, CancellationToken, Task<IReadOnlyList<Shopempfaenger>>> _suche;
    /// <summary>
    /// Belongs to the most recent search, and is replaced on every text change so that older
    /// searches see their token cancelled.
    /// </summary>
    private CancellationTokenSource? _laufend;

    /// <summary>
    /// With this constructor _suche stays null, so AufSuche returns at once and no search ever
    /// runs.
    /// </summary>
    public Geschenkfenster()
    {
        InitializeComponent();
    }

    public Geschenkfenster(string produkt,
            Func<string, CancellationToken, Task<IReadOnlyList<Shopempfaenger>>> suche) : this()
    {
        _suche = suche;
        Textfeld.Text = Uebersetzung.Text(
            "Für wen ist {0}? Tipp die ersten Buchstaben des Namens und wähl die Person aus der Liste.",
            produkt);
        Hinweis.Text = Uebersetzung.Text("Ab {0} Buchstaben wird gesucht.", 2);

        Suchfeld.TextChanged += AufSuche;
        Trefferliste.SelectionChanged += AufAuswahl;
        Trefferliste.DoubleTapped += AufDoppelklick;

        Opened += (_, _) => Suchfeld.Focus();
        // Cancels a search still waiting or running and detaches the handlers wired above.
        Closed += (_, _) =>
        {
            _laufend?.Cancel();
            Suchfeld.TextChanged -= AufSuche;
            Trefferliste.SelectionChanged -= AufAuswahl;
            Trefferliste.DoubleTapped -= AufDoppelklick;
        };
    }

    private async void AufSuche(object? sender, TextChangedEventArgs e)
    {
        if (_suche == null) return;
        _laufend?.Cancel();
        _laufend = new CancellationTokenSource();
        var token = _laufend.Token;

        // The old hits and the enabled button are cleared before the text is checked, so a
        // too-short text never leaves a stale choice selectable.
        Trefferliste.ItemsSource = null;
        Weiterknopf.IsEnabled = false;

        if (!Shopregeln.SucheTaugt(Suchfeld.Text))
        {
            Hinweis.Text = Uebersetzung.Text("Ab {0} Buchstaben wird gesucht.", 2);
            return;
        }

        try
        {
            // Kurz warten, damit nicht für jeden einzelnen Buchstaben eine Anfrage hinausgeht.
            await Task.Delay(250, token);
            var treffer = await _suche((Suchfeld.Text ?? "").Trim(), token);
            if (token.IsCancellationRequested) return; // der Text hat sich zwischenzeitlich geändert
            Trefferliste.ItemsSource = treffer;
            Hinweis.Text = treffer.Count == 0
                ? Uebersetzung.Text("Niemand gefunden. Prüf die Schreibweise.")
                : Uebersetzung.Text("Klick die richtige Person an.");
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (ApiException ex) { Hinweis.Text = ex.Message; }
    }

    private void AufAuswahl(object? sender, SelectionChangedEventArgs e)
    {
        // Weiterknopf is enabled only while a Shopempfaenger is selected.
        Weiterknopf.IsEnabled = Trefferliste.SelectedItem is Shopempfaenger;
    }

    private void AufDoppelklick(object? sender, TappedEventArgs e)
    {
        // Without a selection the double tap does nothing and the window stays open.
        if (Trefferliste.SelectedItem is Shopempfaenger ziel) Close(ziel);
    }

    private void AufWeiter(object? sender, RoutedEventArgs e)
    {
        if (Trefferliste.SelectedItem is Shopempfaenger ziel) Close(ziel);
    }

    /// <summary>
    /// A null result tells the caller that no recipient was chosen.
    /// </summary>
    private void AufAbbrechen(object? sender, RoutedEventArgs e) => Close(null);
}
