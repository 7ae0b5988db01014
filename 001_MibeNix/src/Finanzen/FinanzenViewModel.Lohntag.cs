using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Services;

namespace MibeNix.Finanzen;

/// <summary>Der Lohntag des Unternehmenskontos: wann im Monat das Gehalt dort
/// angewiesen wird.</summary>
public sealed partial class FinanzenViewModel
{
    /// <summary>Ein Eintrag je Tag, den jeder Monat hat: 1 bis 28.</summary>
    public IReadOnlyList<int> Lohntage { get; } = [.. Enumerable.Range(1, 28)];

    /// <summary>Der gewählte Tag. Gespeichert wird erst beim Klick auf »Speichern«.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Lohntaghinweis))]
    private int _lohntag = 1;

    [ObservableProperty]
    private string _lohntagmeldung = "";

    public string Lohntaghinweis => Kilometergeldregeln.Lohntaghinweis(Lohntag);

    /// <summary>Der Tag des Unternehmenskontos, das gerade ausgewählt ist. Nur dort
    /// gibt es einen Tag, den man verstellen darf.</summary>
    public bool DarfLohntag => Darf(Recht.ZahltagVerwalten)
        && GewaehltesKonto?.Art == Kontoart.Speditionskonto;

    /// <summary>Der gespeicherte Tag der Spedition, sobald das Blatt offen ist.</summary>
    private async Task HoleLohntagAsync()
    {
        try
        {
            // Uses the login of the selected account, so the day is read for that company.
            Lohntag = (await KontoApi.LohntagAsync()).Tag;
        }
        catch (ApiException fehler)
        {
            Fehler = Klartext(fehler);
        }
    }

    [RelayCommand]
    private async Task SpeichereLohntagAsync()
    {
        Lohntagmeldung = "";
        Fehler = "";
        if (!Kilometergeldregeln.LohntagGueltig(Lohntag))
        {
            Fehler = Kilometergeldregeln.Lohntagfehler;
            return;
        }

        try
        {
            // The saved day is taken from what the server returns, in case it differs from the
            // value that was sent.
            Lohntag = (await KontoApi.LohntagSetzenAsync(Lohntag)).Tag;
            Lohntagmeldung = Uebersetzung.Text(
                "Gespeichert. Das Gehalt kommt ab jetzt am {0}. jedes Monats, alle Fahrer bekommen Bescheid.",
                Lohntag);
        }
        catch (ApiException fehler)
        {
            Fehler = Klartext(fehler);
        }
    }
}
