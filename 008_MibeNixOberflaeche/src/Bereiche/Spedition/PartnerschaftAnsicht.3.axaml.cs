/*
 * Shows a company's price versions in an Avalonia control. A click on a radio button only logs
 * that version as approved. A right-click asks for yes/no confirmation and then has the lifecycle
 * object cancel that company's price version. Both handlers take the company entry from the
 * sender's DataContext and ignore any other sender.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using MibeNix.Gemeinsam;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PartnerschaftAnsicht : UserControl
{
    /// <summary>
    /// Must be assigned from outside; while it is null, right-clicks return before any dialog
    /// opens.
    /// </summary>
    public Partnerschaft_Lebenszyklus? Lebenszyklus { get; set; }

    public PartnerschaftAnsicht()
    {
        InitializeComponent();
    }

    private void Kugel_Klick(object? sender, RoutedEventArgs e)
    {
        if (sender is not RadioButton knopf) return;
        if (knopf.DataContext is not Unternehmens_Eintrag eintrag) return;

        Konsole.Schreibe("[OBERFLAECHE]",
            $"Preis-Version {eintrag.VersionsNr} für {eintrag.Unternehmens_Nr} genehmigt.");
    }

    /// <summary>
    /// Rechtsklick: bestätigt die Aufhebung und lässt den Lebenszyklus
    /// die Preis-Version des Unternehmens aufheben.
    /// </summary>
    private async void Unternehmen_RechtsKlick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Avalonia.Input.InputElement eingabe) return;
        if (eingabe.DataContext is not Unternehmens_Eintrag eintrag) return;
        if (Lebenszyklus is null) return;

        WindowIcon? fensterSymbol = (TopLevel.GetTopLevel(this) as Window)?.Icon;
        Ja_Nein_Dialog? bestaetigung = new()
        {
            Icon = fensterSymbol,
            Text = $"Preis-Version für {eintrag.Unternehmens_Nr} wirklich aufheben?",
        };

        // The dialog is owned by this control's top-level window, and the method resumes only once
        // it closes.
        await bestaetigung.ShowDialog((Window?)TopLevel.GetTopLevel(this));

        // Any decision other than Ja ends the handler without changes.
        if (!(bestaetigung.Entscheidung == Ja_Nein_Entscheidung.Ja)) return;

        // The cancellation runs on a thread-pool thread, and BeiAufhebung is set on the UI thread
        // only after UnternehmenAufheben has finished.
        await Task.Run(() => Lebenszyklus.UnternehmenAufheben(eintrag.Unternehmens_Nr));
        await Dispatcher.UIThread.InvokeAsync(() =>
            Lebenszyklus.BeiAufhebung = true);
    }
}
