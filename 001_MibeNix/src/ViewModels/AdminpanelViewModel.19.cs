/*
 * Holds the Adminpanel view model's bindable state as backing fields. For each field,
 * [ObservableProperty] makes the CommunityToolkit generator emit a public property that raises
 * PropertyChanged when its value changes. NotifyPropertyChangedFor also raises change events for
 * the named dependent properties, so bindings to those derived values refresh whenever a source
 * field changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Gemeinsam.Models;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstKasseEts2))]
    private bool _kasseAts;

    /// <summary>
    /// Starts at "alle". Each change re-notifies IstKasseAlle, IstKasseEin and IstKasseAus
    /// together, so all three stay in step with this one string.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstKasseAlle))]
    [NotifyPropertyChangedFor(nameof(IstKasseEin))]
    [NotifyPropertyChangedFor(nameof(IstKasseAus))]
    private string _kasseArt = "alle";

    /// <summary>
    /// Null at start. A change refreshes both HatKasseKategorie and KasseBuchungstitel.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatKasseKategorie))]
    [NotifyPropertyChangedFor(nameof(KasseBuchungstitel))]
    private string? _kasseKategorie;

    [ObservableProperty]
    private string _kasseSuchtext = string.Empty;

    [ObservableProperty]
    private string _kasseStand = "0,00 €";

    [ObservableProperty]
    private bool _kasseStandMinus;

    [ObservableProperty]
    private string _kasseEingenommen = "0,00 €";

    [ObservableProperty]
    private string _kasseAusgegeben = "0,00 €";

    [ObservableProperty]
    private string _kasseErgebnis = "0,00 €";

    /// <summary>
    /// Both KasseSeite and KasseSeitenzahl refresh KasseSeitentext and KasseHatWeiter. Only this
    /// field also refreshes KasseHatVorher.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KasseSeitentext))]
    [NotifyPropertyChangedFor(nameof(KasseHatVorher))]
    [NotifyPropertyChangedFor(nameof(KasseHatWeiter))]
    private int _kasseSeite;

    /// <summary>
    /// Only the page count refreshes KasseMehrereSeiten.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KasseSeitentext))]
    [NotifyPropertyChangedFor(nameof(KasseHatWeiter))]
    [NotifyPropertyChangedFor(nameof(KasseMehrereSeiten))]
    private int _kasseSeitenzahl;

    [ObservableProperty]
    private bool _keineBuchungPasst;

    [ObservableProperty]
    private string _fuhrparkFilter = "alle";

    /// <summary>
    /// Null at start. A change refreshes HatFuhrparkNiederlassung and FuhrparkNiederlassungText.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatFuhrparkNiederlassung))]
    [NotifyPropertyChangedFor(nameof(FuhrparkNiederlassungText))]
    private int? _fuhrparkNiederlassung;

    /// <summary>
    /// Starts as an empty array, not null, so bindings can enumerate it before it is first
    /// assigned.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<Firmenchip> _fuhrparkfilterchips = Array.Empty<Firmenchip>();

    [ObservableProperty]
    private bool _keinFahrzeugPasst;

    [ObservableProperty]
    private string _firmenmitgliedertitel = "Alle Firmenmitglieder";

    [ObservableProperty]
    private string _verwaltungName = string.Empty;

    [ObservableProperty]
    private string _verwaltungTag = string.Empty;

    [ObservableProperty]
    private string _verwaltungBeschreibung = string.Empty;

    /// <summary>
    /// The Regel values are held as text, each starting at "0".
    /// </summary>
    [ObservableProperty]
    private string _regelSpesen = "0";

    [ObservableProperty]
    private string _regelMaxLkw = "0";

    [ObservableProperty]
    private string _regelTempoEts2 = "0";

    [ObservableProperty]
    private string _regelTempoAts = "0";

    [ObservableProperty]
    private string _regelSchaden = "0";

    [ObservableProperty]
    private string _regelAbkuehlung = "0";

    [ObservableProperty]
    private string _regelMiete = "0";

    [ObservableProperty]
    private string _regelStorno = "0";

    /// <summary>
    /// Unlike the other Regel fields, this one is an int and defaults to 30.
    /// </summary>
    [ObservableProperty]
    private int _regelLohntag = 30;
}
