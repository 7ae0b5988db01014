/*
 * Each field marked ObservableProperty gets a public property from the CommunityToolkit source
 * generator, which raises PropertyChanged only when the new value differs. The
 * NotifyPropertyChangedFor attributes also raise notifications for computed properties in the rest
 * of this partial class, so their bindings refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Spedition;

namespace MibeNix.Niederlassungen;

public sealed partial class NiederlassungenViewModel : ObservableObject, ISeitenabschied, IStandortseite
{
	/// <summary>
	/// Changing the make or model re-queries AufnehmenCommand's CanExecute, so the command's
	/// enabled state follows these inputs.
	/// </summary>
	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(AufnehmenCommand))]
	private string _modMarke;

	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(AufnehmenCommand))]
	private string _modModell;

	/// <summary>
	/// One assignment to _blatt refreshes five dependent properties at once.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(BlattOffen))]
	[NotifyPropertyChangedFor(nameof(IstBlattFahrzeug))]
	[NotifyPropertyChangedFor(nameof(IstBlattHaendler))]
	[NotifyPropertyChangedFor(nameof(IstBlattKauf))]
	[NotifyPropertyChangedFor(nameof(Blattbreite))]
	private string _blatt;

	/// <summary>
	/// Eleven dependent properties are derived from this one field. Any new property computed from
	/// it must be listed here, or its binding keeps showing the old value.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(HatOffenes))]
	[NotifyPropertyChangedFor(nameof(OffenerOrt))]
	[NotifyPropertyChangedFor(nameof(Eigentumstext))]
	[NotifyPropertyChangedFor(nameof(DarfOffenesBearbeiten))]
	[NotifyPropertyChangedFor(nameof(DarfOffenesZuweisen))]
	[NotifyPropertyChangedFor(nameof(DarfOffenesVerkaufen))]
	[NotifyPropertyChangedFor(nameof(DarfOffenesAbloesen))]
	[NotifyPropertyChangedFor(nameof(ZeigeOffenWerkstatt))]
	[NotifyPropertyChangedFor(nameof(ZeigeAufDenHof))]
	[NotifyPropertyChangedFor(nameof(Abloesefrage))]
	[NotifyPropertyChangedFor(nameof(Abloesebeschriftung))]
	private MibeNix.Contracts.Niederlassungen.Fahrzeugzeile? _offenesFahrzeug;

	[ObservableProperty]
	private bool _fragtVerkauf;

	[ObservableProperty]
	private bool _fragtAbloese;

	[ObservableProperty]
	private bool _bearbeitet;

	[ObservableProperty]
	private MibeNix.Contracts.Niederlassungen.Fahrerwahl? _bearbeiteFahrer;

	[ObservableProperty]
	private string _bearbeiteEigenname;

	[ObservableProperty]
	private string _bearbeiteKennzeichen;

	/// <summary>
	/// BearbeiteLand is notified here, so it follows the chosen location.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(BearbeiteLand))]
	private MibeNix.Contracts.Niederlassungen.Niederlassungszeile? _bearbeiteStandort;

	[ObservableProperty]
	private string _umzughinweis;

	/// <summary>
	/// Changing _spiel refreshes the four properties that depend on it, such as currency and price
	/// text.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IstAts))]
	[NotifyPropertyChangedFor(nameof(Waehrung))]
	[NotifyPropertyChangedFor(nameof(Preishinweis))]
	[NotifyPropertyChangedFor(nameof(Kaufbeschriftung))]
	private int _spiel;
	[ObservableProperty]
	private string _suche;
	[ObservableProperty]
	private Landwahl? _gewaehlteLandwahl;
	[ObservableProperty]
	private string? _gewaehltesLand;
	[ObservableProperty]
	private bool _nurBezahlbare;
	[ObservableProperty]
	private Kaufstadt? _gewaehlteStadt;
	/// <summary>
	/// Changing the chosen company refreshes KannKaufen and the two purchase texts.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(KannKaufen))]
	[NotifyPropertyChangedFor(nameof(KaufHinweis))]
	[NotifyPropertyChangedFor(nameof(KaufFirmentext))]
	private Kauffirma? _gewaehlteFirma;

	/// <summary>
	/// KeineFirmen depends on the loading flag, so it is re-notified whenever loading starts or
	/// ends.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(KeineFirmen))]
	private bool _laedtFirmen;
	[ObservableProperty]
	private bool _zeigeHandeingabe;
}
