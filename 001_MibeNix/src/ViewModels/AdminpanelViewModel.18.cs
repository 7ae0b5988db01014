/*
 * Holds the bindable state of an admin panel view model: trip form fields, search, filter and sort
 * state for the company list, and the detail view of one company. The CommunityToolkit.Mvvm source
 * generator implements each partial property and raises PropertyChanged when a new value differs
 * from the old one. Derived properties named in NotifyPropertyChangedFor get their own
 * notification from the same assignment, so bound views refresh them without a separate call.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>
    /// Setting an equal value raises no notification, because the generated setter compares old and
    /// new values first.
    /// </summary>
    [ObservableProperty]
    public partial string FahrtFormFrachtSchaden { get; set; }

    [ObservableProperty]
    public partial string FahrtFormAnhaengerSchaden { get; set; }

    [ObservableProperty]
    public partial bool FahrtFormLkwMitziehen { get; set; }

    [ObservableProperty]
    public partial string FahrtFormGrund { get; set; }

    [ObservableProperty]
    public partial string SpeditionenSuchtext { get; set; }

    [ObservableProperty]
    public partial string Speditionsfilter { get; set; }

    [ObservableProperty]
    public partial string Speditionssortierung { get; set; }

    /// <summary>
    /// These read-only lists are only ever replaced as a whole, so a change reaches the view by
    /// assigning a new list instance.
    /// </summary>
    [ObservableProperty]
    public partial IReadOnlyList<Firmenchip> Speditionsfilterchips { get; set; }

    [ObservableProperty]
    public partial IReadOnlyList<Firmenchip> Speditionssortierchips { get; set; }

    [ObservableProperty]
    public partial bool KeineSpeditionPasst { get; set; }

    #region Firma im Detail

    /// <summary>
    /// Assigning a company page notifies the page itself plus 27 derived display properties. Any
    /// new property that reads Firmenseite must be added to this list, or its binding keeps showing
    /// the previous company.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeSpeditionsliste))]
    [NotifyPropertyChangedFor(nameof(ZeigeSpeditionsdetail))]
    [NotifyPropertyChangedFor(nameof(FirmaKuerzel))]
    [NotifyPropertyChangedFor(nameof(FirmaTitel))]
    [NotifyPropertyChangedFor(nameof(FirmaTag))]
    [NotifyPropertyChangedFor(nameof(FirmaUnterzeile))]
    [NotifyPropertyChangedFor(nameof(FirmaBeschreibung))]
    [NotifyPropertyChangedFor(nameof(FirmaGesperrt))]
    [NotifyPropertyChangedFor(nameof(FirmaOffen))]
    [NotifyPropertyChangedFor(nameof(FirmaGesperrtSeit))]
    [NotifyPropertyChangedFor(nameof(FirmaSperrsatz))]
    [NotifyPropertyChangedFor(nameof(FirmaMitglieder))]
    [NotifyPropertyChangedFor(nameof(FirmaKasseEts2))]
    [NotifyPropertyChangedFor(nameof(FirmaKasseMinus))]
    [NotifyPropertyChangedFor(nameof(FirmaKasseAts))]
    [NotifyPropertyChangedFor(nameof(FirmaFahrten7))]
    [NotifyPropertyChangedFor(nameof(FirmaErgebnis))]
    [NotifyPropertyChangedFor(nameof(FirmaErgebnisMinus))]
    [NotifyPropertyChangedFor(nameof(FirmaEingenommen))]
    [NotifyPropertyChangedFor(nameof(FirmaAusgegeben))]
    [NotifyPropertyChangedFor(nameof(FirmaSparkline))]
    [NotifyPropertyChangedFor(nameof(FirmaFahrtenzeile))]
    [NotifyPropertyChangedFor(nameof(FirmaSteuerAbgegeben))]
    [NotifyPropertyChangedFor(nameof(FirmaSteuerFehlt))]
    [NotifyPropertyChangedFor(nameof(FirmaSteuerzeile))]
    [NotifyPropertyChangedFor(nameof(FirmaDarlehenzeile))]
    [NotifyPropertyChangedFor(nameof(FirmaHatWebhook))]
    public partial Speditionsseite Firmenseite { get; set; }

    /// <summary>
    /// The tab selection fans out to eight tab flags, so each tab's visibility binding re-reads
    /// whether it is the active one.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstUeberblickreiter))]
    [NotifyPropertyChangedFor(nameof(IstKassenreiter))]
    [NotifyPropertyChangedFor(nameof(IstNiederlassungsreiter))]
    [NotifyPropertyChangedFor(nameof(IstFuhrparkreiter))]
    [NotifyPropertyChangedFor(nameof(IstMitgliederreiter))]
    [NotifyPropertyChangedFor(nameof(IstEinstellungsreiter))]
    [NotifyPropertyChangedFor(nameof(IstVerlaufreiter))]
    [NotifyPropertyChangedFor(nameof(IstXpreiter))]
    public partial Firmenreiter Firmenreiter { get; set; }

    [ObservableProperty]
    public partial Flottenbalken Firmenflotte { get; set; }

    [ObservableProperty]
    public partial int FirmaNiederlassungszahl { get; set; }

    [ObservableProperty]
    public partial int FirmaLkwzahl { get; set; }

    [ObservableProperty]
    public partial int FirmaAnhaengerzahl { get; set; }

    /// <summary>
    /// FuhrparkHatProbleme depends on this count, so the count's setter notifies it as well.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FuhrparkHatProbleme))]
    public partial int FuhrparkProbleme { get; set; }

    /// <summary>
    /// Changing the period notifies the three period flags for 7, 30 and 90 and both income and
    /// expense titles.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstKasse7))]
    [NotifyPropertyChangedFor(nameof(IstKasse30))]
    [NotifyPropertyChangedFor(nameof(IstKasse90))]
    [NotifyPropertyChangedFor(nameof(KasseEingenommenTitel))]
    [NotifyPropertyChangedFor(nameof(KasseAusgegebenTitel))]
    public partial int KasseZeitraum { get; set; }

    #endregion Firma im Detail
}
