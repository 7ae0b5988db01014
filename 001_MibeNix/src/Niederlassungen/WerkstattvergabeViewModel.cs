/*
 * Lists the vehicles of the branches reachable through a Firmenverbund, lets the user pick one,
 * and issues the workshop order for it. LadeAsync fills Fahrzeuge from each company access in
 * turn. Waehle opens a WerkstattauftragViewModel using the rights of the company that owns the
 * vehicle. ErteileAsync sends its Wunsch through that company's service and then reloads the list.
 * Auftrag switches the view between list and order, and Laedt doubles as a busy guard for issuing.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Niederlassungen;
using MibeNix.Services;

namespace MibeNix.Niederlassungen;

/// <summary>Ein Fahrzeug der Werkstattliste mit seiner Niederlassung.</summary>
public sealed class Werkstattfahrzeug
{
	/// <summary>
	/// Pairs a vehicle with the branch row it came from, which the order view needs for stock and
	/// city.
	/// </summary>
	public Werkstattfahrzeug(Fahrzeugzeile fahrzeug, Niederlassungszeile niederlassung)
	{
		Fahrzeug = fahrzeug;
		Niederlassung = niederlassung;
	}

	public Fahrzeugzeile Fahrzeug { get; }
	public Niederlassungszeile Niederlassung { get; }

	/// <summary>Bus oder Spedition, das Firmenschild dieser Zeile.</summary>
	public bool Busherkunft => Fahrzeug.Herkunft == Contracts.Companies.Firmenart.Bus;
	public string Firmenschild => Busherkunft ? Uebersetzung.Text("Bus") : Uebersetzung.Text("Spedition");
	public string Name => Fahrzeug.Anzeigename;

	public string Unterzeile => Uebersetzung.Text("{0} · {1} · {2}", Fahrzeug.Kennzeichentext, Fahrzeug.IstAnhaenger ? Uebersetzung.Text("Anhänger") : Uebersetzung.Text("LKW"),
		Stadtanzeige.Name(Niederlassung.Stadt));

	/// <summary>Der Werkstattstatus bei laufendem Auftrag, sonst der Schaden.</summary>
	public string Zustand => Fahrzeug.HatWerkstattauftrag ? Fahrzeug.Werkstattstatus : Fahrzeug.Schadenstext;
	/// <summary>
	/// A vehicle with a running workshop order cannot be chosen again; see Waehle.
	/// </summary>
	public bool Frei => !Fahrzeug.HatWerkstattauftrag;
}

/// <summary>Die normale Abwicklung über die Firmenbüros: Flotte auswählen,
/// Posten prüfen, erteilen.</summary>
public sealed partial class WerkstattvergabeViewModel : ObservableObject
{
	private readonly Firmenverbund _verbund;
	private readonly INiederlassungsmeldung _meldungen;

	public WerkstattvergabeViewModel(INiederlassungsdienst dienst,
		INiederlassungsrechte rechte, INiederlassungsmeldung meldungen)
		: this(Firmenverbund.Einzeln(dienst, rechte), meldungen)
	{
	}

	public WerkstattvergabeViewModel(Firmenverbund verbund,
		INiederlassungsmeldung meldungen)
	{
		_verbund = verbund;
		_meldungen = meldungen;
		Fahrzeuge.CollectionChanged += (_, _) => OnPropertyChanged(nameof(KeineFahrzeuge));
	}

	public ObservableCollection<Werkstattfahrzeug> Fahrzeuge { get; } = new();

	/// <summary>Das Firmenschild nur bei gemischtem Blick.</summary>
	public bool ZeigeFirmenschild => _verbund.Gemischt;

	/// <summary>Ob irgendeine Firma die Auswahl zulässt.</summary>
	public bool DarfErteilen => _verbund.Irgendeine(r => r.DarfReparieren);

	/// <summary>
	/// Lets callers re-raise DarfErteilen after rights change, since the value is not cached.
	/// </summary>
	public void PruefeRechte() => OnPropertyChanged(nameof(DarfErteilen));
	[ObservableProperty][NotifyPropertyChangedFor(nameof(KeineFahrzeuge))]
	private bool _laedt;

	/// <summary>Der Hinweis nur, wenn er etwas zu sagen hat.</summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(ZeigeFehler))]
	private string _fehler = "";

	/// <summary>
	/// Raised by collection changes and by Laedt, so the empty hint stays hidden while loading.
	/// </summary>
	public bool KeineFahrzeuge => Fahrzeuge.Count == 0 && !Laedt;
	public bool ZeigeFehler => Fehler.Length > 0;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(ZeigeAuftrag), nameof(ZeigeListe))]
	private WerkstattauftragViewModel? _auftrag;

	public bool ZeigeAuftrag => Auftrag is not null;
	public bool ZeigeListe => Auftrag is null;

	public event Action? Erteilt;

	/// <summary>
	/// Remembered so ErteileAsync can reload the same game.
	/// </summary>
	private int _spiel;

	public async Task LadeAsync(int spiel)
	{
		_spiel = spiel;
		Laedt = true;
		Fehler = "";
		try
		{
			// Cleared before the first await, so on an ApiException the list keeps whatever was
			// loaded up to then.
			Fahrzeuge.Clear();
			foreach (var zugang in _verbund.Zugaenge)
			{
				// Im gemischten Blick zählen nur Firmen mit Reparaturrecht.
				if (_verbund.Gemischt && !zugang.Rechte.DarfReparieren)
					continue;
				// Bus companies are loaded only for game 0.
				if (zugang.Bus && spiel != 0)
					continue;
				// Nur die eigenen Niederlassungen des Blatts zeigen.
				var blatt = await zugang.Dienst.BlattAsync(spiel);
				foreach (var zeile in blatt.Meine)
				{
					// Trucks first, then trailers; a null list counts as empty.
					foreach (var fahrzeug in (zeile.Lkws ?? System.Linq.Enumerable.Empty<Fahrzeugzeile>()).Concat(zeile.Anhaengerliste ?? System.Linq.Enumerable.Empty<Fahrzeugzeile>()))
						Fahrzeuge.Add(new Werkstattfahrzeug(fahrzeug, zeile));
				}
			}
		}
		catch (ApiException fehler)
		{
			// Only ApiException is caught; other exceptions leave the method after finally resets
			// Laedt.
			Fehler = fehler.Message;
		}
		finally
		{
			Laedt = false;
			OnPropertyChanged(nameof(KeineFahrzeuge));
		}
	}

	[RelayCommand]
	private void Waehle(Werkstattfahrzeug? wahl)
	{
		if (wahl is null)
			return;
		if (!wahl.Frei)
		{
			_meldungen.Fehler(Uebersetzung.Text("{0} hat schon einen Werkstattauftrag: {1}.", wahl.Name, wahl.Fahrzeug.Werkstattstatus));
			return;
		}
		// Fuer is looked up by the vehicle's origin, so in a mixed view each vehicle gets its own
		// company's rights.
		var rechte = _verbund.Fuer(wahl.Fahrzeug.Herkunft).Rechte;
		// Es gelten die Rechte der Firma, zu der das Fahrzeug gehört.
		Auftrag = new WerkstattauftragViewModel(wahl.Fahrzeug, wahl.Niederlassung,
			rechte.DarfReparieren, rechte.DarfPruefen);
	}

	[RelayCommand]
	private void Zurueck() => Auftrag = null;

	[RelayCommand]
	private async Task ErteileAsync()
	{
		var auftrag = Auftrag;
		// The Laedt check blocks a second issue while one is still running.
		if (auftrag is null || !auftrag.KannErteilen || Laedt)
			return;
		var meldung = "";
		Laedt = true;
		Fehler = "";
		try
		{
			var zugang = _verbund.Fuer(auftrag.Fahrzeug.Herkunft);
			await zugang.Dienst.WerkstattauftragErteilenAsync(auftrag.Wunsch);
			_meldungen.Erfolg(auftrag.Extern
				? Uebersetzung.Text("{0} ist bei der fremden Werkstatt angemeldet.", auftrag.Titel)
				: Uebersetzung.Text("Werkstattauftrag für {0} erteilt. Ein Mechaniker übernimmt ihn unter Werkstatt.", auftrag.Titel));
			Auftrag = null;
			Erteilt?.Invoke();
		}
		catch (ApiException fehler)
		{
			// Kept apart from Fehler because the reload below clears Fehler at its start.
			meldung = fehler.Message;
			Fehler = meldung;
		}
		finally
		{
			Laedt = false;
		}
		// Reloads whether issuing succeeded or failed; on failure Auftrag stays open.
		await LadeAsync(_spiel);
		// Restores the issue error unless the reload set its own error.
		if (meldung.Length > 0 && !ZeigeFehler)
			Fehler = meldung;
	}
}
