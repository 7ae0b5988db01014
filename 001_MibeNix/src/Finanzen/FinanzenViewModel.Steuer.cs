/*
 * Holds the open tab of the tax sheet as a number and exposes one boolean per tab for radio-style
 * binding. It also has a command that copies the IBAN to the clipboard and briefly changes the
 * button caption.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MibeNix.Finanzen;

/// <summary>Die drei Reiter des Steuerblatts.</summary>
public sealed partial class FinanzenViewModel
{
    /// <summary>Der offene Reiter: 0 die Erklärung, 1 die Rücklage,
    /// 2 die Übung; je einer in <see cref="Steuer"/>.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstSteuerErklaerung),
        nameof(IstSteuerRuecklage), nameof(IstSteuerUebung))]
    private int _steuerreiter;

    /// <summary>
    /// Setting false does nothing, so a radio button being unchecked cannot clear the tab; only the
    /// one being checked moves Steuerreiter.
    /// </summary>
    public bool IstSteuerErklaerung
    {
        get => Steuerreiter == 0;
        set { if (value) Steuerreiter = 0; }
    }

    public bool IstSteuerRuecklage
    {
        get => Steuerreiter == 1;
        set { if (value) Steuerreiter = 1; }
    }

    public bool IstSteuerUebung
    {
        get => Steuerreiter == 2;
        set { if (value) Steuerreiter = 2; }
    }

    // ----- Kontostand und Buchungen -----

    [ObservableProperty] private string _kopiertext = Uebersetzung.Text("IBAN kopieren");

    [RelayCommand]
    private async Task KopiereIbanAsync()
    {
        // Without a clipboard service or an IBAN there is nothing to copy.
        if (_ablage is null || Iban.Length == 0)
            return;
        _ablage.Kopiere(Iban);
        Kopiertext = Uebersetzung.Text("Kopiert");
        // The caption shows the copied text for two seconds and then returns to its normal
        // wording.
        await Task.Delay(TimeSpan.FromSeconds(2));
        Kopiertext = Uebersetzung.Text("IBAN kopieren");
    }
}
