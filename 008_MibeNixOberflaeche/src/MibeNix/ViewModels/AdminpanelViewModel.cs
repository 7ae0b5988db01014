/*
 * A view model for admin ride handling that holds the ride list, the selected ride with its event
 * and history rows, intervention commands, dialog visibility flags and form fields. The
 * selection-based flags are computed from GewaehlteFahrt each time they are read.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ViewModelBase, IAdminFahrtrichtigstellungFassade
{
    public ObservableCollection<Adminfahrt> FahrtenListe { get; }
    /// <summary>
    /// This flag is stored rather than computed from FahrtenListe, so it has to be set whenever the
    /// list changes.
    /// </summary>
    [ObservableProperty] private bool _fahrtenLeer;
    [ObservableProperty] private Adminfahrt? _gewaehlteFahrt;
    public bool KeineFahrtGewaehlt => GewaehlteFahrt is null;
    public bool HatGewaehlteFahrt => GewaehlteFahrt is not null;

    public ObservableCollection<Fahrtereigniszeile> FahrtEreignisse { get; } = new();
    [ObservableProperty] private bool _fahrtereignisseLeer;

    public ObservableCollection<Fahrtverlaufzeile> FahrtVerlaufListe { get; } = new();
    [ObservableProperty] private bool _fahrtverlaufLeer;

    /// <summary>
    /// This is false with no selection, and otherwise follows KannEingreifen of the selected ride.
    /// </summary>
    public bool ZeigeFahrtEingriffe => GewaehlteFahrt is not null && GewaehlteFahrt.KannEingreifen;
    public IRelayCommand FrageFahrtRichtigstellenCommand { get; }
    public IRelayCommand FrageFahrtAbbruchCommand { get; }
    public IRelayCommand FrageFahrtPapierkorbCommand { get; }
    public IAsyncRelayCommand<Adminfahrt?> FahrtZurueckholenCommand { get; }

    /// <summary>
    /// The setter is private, so only this class can open or close these dialogs and bindings can
    /// only read them.
    /// </summary>
    [ObservableProperty] public partial bool ZeigeFahrtdialog { get; private set; }
    [ObservableProperty] public partial bool ZeigeFahrtRichtigstellen { get; private set; }

    [ObservableProperty] private int _fahrtFormZustand;
    /// <summary>
    /// This is true only for state 0; for example, a state of 2 gives false.
    /// </summary>
    public bool FahrtZustandFrei => FahrtFormZustand == 0;
    [ObservableProperty] private string _fahrtFormStrecke = "";
    [ObservableProperty] private string _fahrtFormVon = "";
    [ObservableProperty] private string _fahrtFormFrachtSchaden = "";
}
