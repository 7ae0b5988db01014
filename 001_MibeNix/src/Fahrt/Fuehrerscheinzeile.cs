namespace MibeNix.Fahrt;

using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;

/// <summary>Eine heruntergezählte Frist im Führerschein-Bereich.</summary>
public sealed partial class Fuehrerscheinzeile : ObservableObject
{
    private readonly Fuehrerscheinbereich _bereich;

    /// <summary>
    /// ZeigeKnopf is computed from Fragt, so every change of Fragt must also notify ZeigeKnopf, or
    /// the button keeps its old visibility.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeKnopf))]
    private bool _fragt;

    /// <summary>Wird gerade zurückgemeldet.</summary>
    [ObservableProperty]
    private bool _laeuft;

    public Fuehrerscheinzeile(Fuehrerscheinbereich eltern, Fuehrerschein schein)
    {
        _bereich = eltern;
        Schein = schein;
    }

    /// <summary>Der Schein selbst.</summary>
    public Fuehrerschein Schein { get; }

    /// <summary>Der Knopf „verlängern“ ist nur da, wo man verlängern darf und gerade nicht nachgefragt wird.</summary>
    public bool ZeigeKnopf => Schein.Verlaengerbar && !Fragt;

    /// <summary>Die Frage wird gestellt; der Knopf darf kein zweites Mal gedrückt werden.</summary>
    [RelayCommand]
    private void FrageNach()
    {
        Fragt = true;
    }

    /// <summary>Nein danke — die Frage ist durch.</summary>
    [RelayCommand]
    private void LassEs()
    {
        Fragt = false;
    }

    /// <summary>Verlängert den Schein über den Führerschein-Bereich.</summary>
    [RelayCommand]
    private async Task Verlaengere()
    {
        // A second press while the extension is still running returns here, so the area is never
        // asked twice at once.
        if (Laeuft)
        {
            return;
        }

        Laeuft = true;
        try
        {
            await _bereich.VerlaengereAsync(this);
        }
        finally
        {
            // Reset in finally so a failed extension does not leave the row stuck in the running
            // state.
            Laeuft = false;
        }
    }
}
