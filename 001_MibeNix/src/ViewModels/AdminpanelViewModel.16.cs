/*
 * Holds observable view state for the admin panel: survey dialogs, beta-tester moderation and its
 * rule form, the phone tier, and the trip filter. ObservableProperty turns each field into a
 * generated property. NotifyPropertyChangedFor makes a change to one field also raise
 * PropertyChanged for each listed dependent property, so bound views re-read them without extra
 * calls.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Betatester;
using MibeNix.Contracts.Companies;
using QRCoder;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>
    /// Setting or clearing the evaluation refreshes ZeigeAuswertung, Umfragekacheln,
    /// HatUmfragekacheln and KannUmfrageSchliessen in the same change.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeAuswertung))]
    [NotifyPropertyChangedFor(nameof(Umfragekacheln))]
    [NotifyPropertyChangedFor(nameof(HatUmfragekacheln))]
    [NotifyPropertyChangedFor(nameof(KannUmfrageSchliessen))]
    private Umfrageauswertung? _auswertung;

    /// <summary>
    /// This field and the answer target below both notify ZeigeUmfragedialog, so a change to either
    /// one refreshes the shared dialog visibility.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeUmfrageschliessfrage))]
    [NotifyPropertyChangedFor(nameof(ZeigeUmfragedialog))]
    private Umfragezeile? _zuSchliessendeUmfrage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeUmfrageantwort))]
    [NotifyPropertyChangedFor(nameof(ZeigeUmfragedialog))]
    private Umfragetext? _umfrageantwortZiel;

    /// <summary>Anzeigetitel im Umfrage-Auswerten-Dialog.</summary>
    [ObservableProperty]
    private string _umfrageantwortTitel = "Auswerten";

    /// <summary>Antworttext im Umfrage-Auswerten-Dialog.</summary>
    [ObservableProperty]
    private string _umfrageantwortText = string.Empty;

    /// <summary>
    /// Starts at BetatesterGruende.WarnungTonfall.Kennung, so a category is already selected before
    /// the user picks one.
    /// </summary>
    [ObservableProperty]
    private string _betatesterGrundKategorie = BetatesterGruende.WarnungTonfall.Kennung;

    [ObservableProperty]
    private string _betatesterGrundText = string.Empty;

    /// <summary>
    /// Changing the open card refreshes both ZeigeBetaSchublade and BetaAntworttitel.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeBetaSchublade))]
    [NotifyPropertyChangedFor(nameof(BetaAntworttitel))]
    private Betatesterkarte? _betaOffeneKarte;

    /// <summary>
    /// A new profile refreshes BetaHatSterne, BetaOhneSterne and BetaSterneSchnitt together, so the
    /// star summary matches the loaded profile.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BetaHatSterne))]
    [NotifyPropertyChangedFor(nameof(BetaOhneSterne))]
    [NotifyPropertyChangedFor(nameof(BetaSterneSchnitt))]
    private Betatesterprofil? _betatesterprofil;

    [ObservableProperty]
    private string _betatesterNotizText = string.Empty;

    /// <summary>Aktueller Eingriff für den Grundliste-Formatter.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeBetaGrund))]
    [NotifyPropertyChangedFor(nameof(BetaGrundTitel))]
    [NotifyPropertyChangedFor(nameof(BetaGrundSatz))]
    [NotifyPropertyChangedFor(nameof(BetaGrundKnopf))]
    [NotifyPropertyChangedFor(nameof(BetaGrundliste))]
    private string _betaEingriff;

    /// <summary>
    /// Bindings re-evaluate ZeigeBetaAntwort whenever the targeted star row changes, including when
    /// it is set back to null.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeBetaAntwort))]
    private Sternebewertungszeile? _betaAntwortStern;

    [ObservableProperty]
    private string _betaAntworttext = string.Empty;

    [ObservableProperty]
    private string _betaAntwortfehler = string.Empty;

    /// <summary>
    /// Replacing the settings object refreshes BetaRegelzeile.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BetaRegelzeile))]
    private Betatestereinstellungen? _betatesterEinstellungen;

    [ObservableProperty]
    private bool _betatesterEinstellungenOffen;

    /// <summary>
    /// The rule-form values are kept as strings for text-box binding, so any entry is stored
    /// exactly as typed.
    /// </summary>
    [ObservableProperty]
    private string _betatesterEinstMindestAuftraege = "5";

    [ObservableProperty]
    private string _betatesterEinstMindestKontoTage = "14";

    [ObservableProperty]
    private string _betatesterEinstSperreNachAblehnungTage = "14";

    [ObservableProperty]
    private string _betatesterEinstEntzugNachTagenOhneBewertung = "90";

    [ObservableProperty]
    private string _betatesterEinstWarnungAbTagen = "30";

    [ObservableProperty]
    private string _betaRegelfehler = string.Empty;

    /// <summary>
    /// Changing the tier also raises a change notification for Handystufenname.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Handystufenname))]
    private Handystufe? _handystufe;

    [ObservableProperty]
    private string _handykontoEingabe = string.Empty;

    /// <summary>Suchtext für den Fahrten-Filter.</summary>
    [ObservableProperty]
    private string _fahrtenSuchtext = string.Empty;
}
