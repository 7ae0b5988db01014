/*
 * Shows a one-time "what's new" dialog after an update. ZeigeWennNoetig compares the stored
 * version with the running one, parses the stored text, clears the stored marker, and opens the
 * window only when the summary has content. The constructor fills the fields and builds the count
 * line through Zaehlzeile.
 */
using System.Collections.Generic;
using System.Windows;
using MibeNix.Contracts.Updates;
using MibeNix.Services;

namespace MibeNix.Aktualisierung;

/// <summary>
/// Die erste Ansicht nach einem Update: was die neue Fassung können soll.
/// </summary>
public partial class Neuerungenfenster : Window
{
    public Neuerungenfenster(string fassung, Neuerungsuebersicht uebersicht)
    {
        InitializeComponent();
        Fassung.Text = fassung;
        Art.Text = uebersicht.Art;
        Kennzahlen.Text = Zaehlzeile(uebersicht);
        Bereiche.ItemsSource = uebersicht.Bereiche;
    }

    /// <summary>
    /// Example: Anzahl 3, one area, Neue 0 gives "3 ÄNDERUNGEN   ·   1 BEREICH"; only exactly 1
    /// takes the singular, so 0 reads "0 ÄNDERUNGEN".
    /// </summary>
    private static string Zaehlzeile(Neuerungsuebersicht uebersicht)
    {
        var teile = new List<string>
        {
            uebersicht.Anzahl == 1 ? "1 ÄNDERUNG" : $"{uebersicht.Anzahl} ÄNDERUNGEN",
            uebersicht.Bereiche.Count == 1 ? "1 BEREICH" : $"{uebersicht.Bereiche.Count} BEREICHE",
        };
        if (uebersicht.Neue > 0)
            teile.Add($"{uebersicht.Neue} NEU");
        return string.Join("   ·   ", teile);
    }

    private void SchliessenGeklickt(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Beim ersten Start nach einem Update zeigen, danach nie wieder. Der
    /// Merker wird auch bei leerer Übersicht weggeräumt, sonst bliebe eine
    /// angefangene Anzeige dauerhaft liegen.
    /// </summary>
    public static void ZeigeWennNoetig(Einstellungen einstellungen)
    {
        var fassung = einstellungen.NeuerungenFassung;
        // A missing or different stored version leaves the marker untouched.
        if (string.IsNullOrEmpty(fassung) || fassung != UpdateService.EigeneVersionText)
            return;

        var uebersicht = Neuerungsuebersicht.AusText(einstellungen.NeuerungenText);
        // Cleared before the emptiness check and before the dialog opens.
        einstellungen.MerkeNeuerungen(null, null);

        if (!uebersicht.HatEtwas)
            return;

        var fenster = new Neuerungenfenster(fassung, uebersicht);
        // Ohne Hauptfenster, zum Beispiel in Tests, geht es ohne Besitzer.
        var haupt = Application.Current?.MainWindow;
        // Owner and centring only when a main window exists and is loaded.
        if (haupt is { IsLoaded: true })
        {
            fenster.Owner = haupt;
            fenster.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        fenster.ShowDialog();
        // Focus returns to the owner after the modal dialog closes; skipped without one.
        if (fenster.Owner is { } vorher)
        {
            vorher.Activate();
            vorher.Focus();
        }
    }
}
