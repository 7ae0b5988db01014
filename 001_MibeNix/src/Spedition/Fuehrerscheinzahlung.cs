/*
 * Wraps one driving licence in a pay button with a confirmation step. Frage opens the prompt and
 * hides the button through ZeigeKnopf, and LassEs closes it again. ZahleAsync hands the payment to
 * the shared card view model.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;

namespace MibeNix.Spedition;

public sealed partial class Fuehrerscheinzahlung : ObservableObject
{
    private readonly MitgliedkarteViewModel karte;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeKnopf))]
    public partial bool Fragt { get; set; }
    [ObservableProperty]
    public partial bool Laeuft { get; set; }

    public Fuehrerschein Schein { get; }
    public bool ZeigeKnopf => !Fragt;

    public Fuehrerscheinzahlung(MitgliedkarteViewModel karte, Fuehrerschein schein)
    {
        this.karte = karte;
        Schein = schein;
    }

    [RelayCommand]
    private void Frage()
    {
        Fragt = true;
    }

    [RelayCommand]
    private void LassEs()
    {
        Fragt = false;
    }

    [RelayCommand]
    private async Task ZahleAsync()
    {
        // A second tap while a payment is still running is ignored, so the same licence is not
        // paid twice.
        if (Laeuft)
        {
            return;
        }

        Laeuft = true;
        Fragt = false;
        try
        {
            await karte.ZahleFuehrerscheinAsync(Schein);
        }
        finally
        {
            // Runs even if the payment throws, so Laeuft never stays stuck at true.
            Laeuft = false;
        }
    }
}
