/*
 * Wraps one uploaded photo of a trip for its card's list, passing the photo's fields through and
 * showing the upload time in local time; deleting goes to the owning card, which hands it on to
 * the list view model.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Auftraege;

// Ein Belegbild in der Liste der Karte.
public sealed partial class Belegbild : ObservableObject
{
    private readonly Auftragskarte _karte;

    public Belegbild(Auftragskarte karte, Fahrtbild bild)
    {
        _karte = karte;
        Bild = bild;
    }

    public Fahrtbild Bild { get; }
    public int Id => Bild.Id;
    public string Wer => Bild.Wer;
    public string Bemerkung => Bild.Bemerkung;
    public bool HatBemerkung => Bild.Bemerkung.Length > 0;
    public string Zeitpunkt => Bild.Hochgeladen.ToLocalTime().ToString("dd.MM.yyyy HH:mm");

    /// <summary>
    /// Starts empty and raises change notifications, so the path can be set after construction.
    /// </summary>
    [ObservableProperty] private string _pfad = "";

    [RelayCommand]
    private Task Loesche() => _karte.LoescheBelegAsync(this);

}
