/*
 * Holds the bindable state of the admin panel: database overview and table choice, data sheet and
 * selected row, log filters, update overview, the anomaly view and its trash step, and the trip
 * list, selection, dialog and form fields. Each partial property gets its body from the
 * CommunityToolkit generator, which raises PropertyChanged only when the new value differs from
 * the old one. A NotifyPropertyChangedFor attribute makes that same setter also announce the named
 * properties, so bindings to them re-read their values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Services;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>
    /// Nullable and never initialized here, so it reads null until something assigns an overview.
    /// </summary>
    [ObservableProperty]
    public partial MibeNix.Contracts.Companies.Datenbankueberblick? Datenbanklage { get; set; }

    [ObservableProperty]
    public partial MibeNix.Contracts.Companies.Tabellenzeile? GewaehlteDatenbanktabelle { get; set; }

    /// <summary>
    /// Starts as an empty string, so a binding reads "" rather than null before the user types.
    /// </summary>
    [ObservableProperty]
    public partial string Datenbanksuche { get; set; } = "";

    /// <summary>
    /// Assigning a new sheet also announces Datenblattstand, so a binding to that name refreshes at
    /// the same moment.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Datenblattstand))]
    public partial MibeNix.Contracts.Companies.Datenblatt? Datenblatt { get; set; }

    /// <summary>
    /// A single row change announces both ZeigeDatenfelder and ZeigeDatenzeilen, so views bound to
    /// either name update together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeDatenfelder))]
    [NotifyPropertyChangedFor(nameof(ZeigeDatenzeilen))]
    public partial MibeNix.Contracts.Companies.Datenblattzeile? GewaehlteDatenzeile { get; set; }

    [ObservableProperty]
    public partial MibeNix.Contracts.Companies.Protokollwahl<MibeNix.Contracts.Companies.Protokollbereich> GewaehlterProtokollbereich { get; set; }

    [ObservableProperty]
    public partial MibeNix.Contracts.Companies.Protokollwahl<MibeNix.Contracts.Companies.Protokollzeitraum> GewaehlterProtokollzeitraum { get; set; }

    [ObservableProperty]
    public partial MibeNix.Contracts.Companies.Protokollperson? GewaehlteProtokollperson { get; set; }

    [ObservableProperty]
    public partial string Protokollsuche { get; set; }

    [ObservableProperty]
    public partial bool ProtokollMehrDa { get; set; }

    [ObservableProperty]
    public partial MibeNix.Contracts.Companies.Updateuebersicht? Updatelage { get; set; }

    /// <summary>
    /// Flipping this flag announces three dependent names at once: Auffaelligansichten,
    /// ZeigeFahrtansicht and ZeigeBotansicht.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Auffaelligansichten))]
    [NotifyPropertyChangedFor(nameof(ZeigeFahrtansicht))]
    [NotifyPropertyChangedFor(nameof(ZeigeBotansicht))]
    public partial bool BotAnsicht { get; set; }

    /// <summary>
    /// Setting or clearing the case also announces ZeigeAuffaelligPapierkorb and
    /// AuffaelligPapierkorbSatz.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeAuffaelligPapierkorb))]
    [NotifyPropertyChangedFor(nameof(AuffaelligPapierkorbSatz))]
    public partial Auffaelligkarte? AuffaelligPapierkorbFall { get; set; }

    [ObservableProperty]
    public partial string AuffaelligPapierkorbgrund { get; set; }

    [ObservableProperty]
    public partial bool FahrtverlaufLeer { get; set; }

    [ObservableProperty]
    public partial bool FahrtereignisseLeer { get; set; }

    [ObservableProperty]
    public partial bool FahrtenLeer { get; set; }

    [ObservableProperty]
    public partial MibeNix.Contracts.Companies.Fahrtenfilter Fahrtenfilter { get; set; }

    /// <summary>
    /// A trip selection fans out to five dependent names, so every trip-related binding refreshes
    /// from one assignment.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatGewaehlteFahrt))]
    [NotifyPropertyChangedFor(nameof(KeineFahrtGewaehlt))]
    [NotifyPropertyChangedFor(nameof(ZeigeFahrtEingriffe))]
    [NotifyPropertyChangedFor(nameof(FahrtZustandFrei))]
    [NotifyPropertyChangedFor(nameof(ZeigeLkwMitziehen))]
    public partial MibeNix.Contracts.Companies.Adminfahrt? GewaehlteFahrt { get; set; }

    /// <summary>
    /// The property shares its name with its type, which C# accepts. Each change announces the four
    /// Zeige…dialog names.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeFahrtdialog))]
    [NotifyPropertyChangedFor(nameof(ZeigeFahrtRichtigstellen))]
    [NotifyPropertyChangedFor(nameof(ZeigeFahrtAbbruchdialog))]
    [NotifyPropertyChangedFor(nameof(ZeigeFahrtPapierdialog))]
    public partial Fahrtdialog Fahrtdialog { get; set; }

    [ObservableProperty]
    public partial int FahrtFormZustand { get; set; }

    /// <summary>
    /// The form fields hold raw text as typed, for example the weight, rather than parsed numbers.
    /// </summary>
    [ObservableProperty]
    public partial string FahrtFormStrecke { get; set; }

    [ObservableProperty]
    public partial string FahrtFormFracht { get; set; }

    [ObservableProperty]
    public partial string FahrtFormVon { get; set; }

    [ObservableProperty]
    public partial string FahrtFormNach { get; set; }

    [ObservableProperty]
    public partial string FahrtFormGewicht { get; set; }
}
