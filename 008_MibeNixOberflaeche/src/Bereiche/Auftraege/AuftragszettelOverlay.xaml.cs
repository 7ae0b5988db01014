/*
 * Opens a separate window that shows the freight document built from one job row; pressing Escape
 * or clicking the sign button closes it.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Themes.Fluent;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public partial class AuftragszettelOverlay : Window
{
  // Auftragszettel — das druckfertige Frachtdokument in eigenem Fenster.
  // Escape oder die Schaltfläche schließt das Fenster.

  public static AuftragszettelOverlay Zeige(JobRow zeile)
  {
    AuftragszettelOverlay o = new();
    // The two further arguments are passed as null, and the built document becomes the window's
    // content.
    o.Anzeige.Content = Frachtbrief.Erzeuge(zeile, null, null);
    o.Show();
    o.Activate();
    return o;
  }

  private void AufTasteGedrueckt(object? sender, KeyEventArgs e)
  {
    if (e.Key == Key.Escape)
      Close();
  }

  /// <summary>
  /// The sign button does nothing but close the window.
  /// </summary>
  private void AufUnterschreibenGeklickt(object? sender, RoutedEventArgs e) => Close();
}
