/*
 * Billing-details dialog: builds a Rechnungsdaten record from the fields, checks it with
 * Rechnungsdatenregeln.Beanstandung, and closes with that record as result, or null on cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MibeNix.Contracts.Companies;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public partial class Rechnungsdatenfenster : Window
{
    public Rechnungsdatenfenster()
    {
        InitializeComponent();
    }

    public Rechnungsdatenfenster(string steamId) : this()
    {
        SteamIdFeld.Text = steamId;
    }

    private void AufWeiter(object? sender, RoutedEventArgs e)
    {
        // The country is the selected item's Tag string, or empty when nothing is selected.
        var land = (LandFeld.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
        var daten = new Rechnungsdaten(
            VornameFeld.Text ?? "", NachnameFeld.Text ?? "",
            StrasseFeld.Text ?? "", PlzFeld.Text ?? "",
            OrtFeld.Text ?? "", land, EmailFeld.Text ?? "");
        var fehler = Rechnungsdatenregeln.Beanstandung(daten);
        // A non-null message shows the warning and keeps the window open.
        if (fehler != null)
        {
            Warnung.Text = fehler;
            Warnung.IsVisible = true;
            return;
        }
        Close(daten);
    }

    private void AufAbbrechen(object? sender, RoutedEventArgs e) => Close(null);
}
