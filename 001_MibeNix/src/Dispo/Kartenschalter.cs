#region Benutzte Bibliotheken

using System.Collections.ObjectModel;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Karte;

#endregion

namespace MibeNix.Dispo;

/// <summary>Schaltet, welche Karte und welche ihrer DLC eingebunden wird [MAP01].</summary>
public sealed partial class Kartenschalter : ObservableObject
{
	#region Öffentliche Eigenschaften

	/// <summary>Die Schalter der DLC des gewählten Ordners.</summary>
	public ObservableCollection<Kartenerweiterungswahl> Erweiterungen { get; }

	/// <summary>Wahr, wenn der gewählte Ordner zu ETS2 gehört.</summary>
	public bool IstEts2 => _spiel == SpielArt.Ets2;

	/// <summary>Wahr, wenn die Karte nackig genutzt wird.</summary>
	public bool IstStandard
	{
		get => !_dienst.Wahl.ProMods;
		// Only a true value acts, so the radio pair needs just the button being selected. The load
		// runs without being awaited, and later changes are not serialized against it.
		set { if (value) _ = WaehleKarteAsync(false); }
	}

	/// <summary>Wahr, wenn ProMods genutzt wird [MAP01].</summary>
	public bool IstProMods
	{
		get => _dienst.Wahl.ProMods;
		set { if (value) _ = WaehleKarteAsync(true); }
	}

	/// <summary>Wahr, wenn für den Ordner Erweiterungen gemeldet wurden.</summary>
	public bool HatErweiterungen => Erweiterungen.Count > 0;

	/// <summary>Der Text im Zusammenklapp-Kopf: "Erweiterungen 2 von 5" bei ETS2 mit ProMods,
	/// sonst "Karten-DLC 2 von 5".</summary>
	public string Erweiterungstext
	{
		get
		{
			int eingeschaltet = Erweiterungen.Count(wahl => wahl.An);
			return IstEts2 && _dienst.Wahl.ProMods
				? Uebersetzung.Text("Erweiterungen {0} von {1}", eingeschaltet, Erweiterungen.Count)
				: Uebersetzung.Text("Karten-DLC {0} von {1}", eingeschaltet, Erweiterungen.Count);
		}
	}

	/// <summary>Wahr, wenn die Liste der Erweiterungen aufgeklappt ist.</summary>
	[ObservableProperty]
	private bool _listeOffen;

	/// <summary>Schaltet alle Erweiterungen auf einmal ein.</summary>
	[RelayCommand]
	private void AlleAn()
	{
		// The folder is read before the loop so the prefix used below matches the current choice.
		string ordner = _dienst.Wahl.Ordner(_spiel);

		// Setting An on each entry calls Schalte, which returns early while _stumm is set. The
		// selection is then written once below, not once per entry.
		_stumm = true;
		foreach (Kartenerweiterungswahl erweiterung in Erweiterungen)
		{
			erweiterung.An = true;
		}
		_stumm = false;

		// Drops every off entry whose key starts with "ordner:", so all add-ons of this folder
		// count as on. Entries of other folders stay untouched.
		_dienst.Waehle(_dienst.Wahl with
		{
			Aus = _dienst.Wahl.Aus
				.Where(eintrag => !eintrag.StartsWith(ordner + ":", StringComparison.Ordinal))
				.ToHashSet(),
		});

		OnPropertyChanged(nameof(Erweiterungstext));
	}

	#endregion

	#region Konstruktor

	/// <summary>Braucht den Dienst, der weiss, was verfügbar ist, und die Wahl im Speicher hält.</summary>
	public Kartenschalter(IKartenquelle dienst)
	{
		_dienst = dienst;
		Erweiterungen = [];
	}

	#endregion

	#region Öffentliche Methoden

	/// <summary>Zeigt, ob und welche Karte es für ein Spiel gibt.</summary>
	public async Task ZeigeAsync(SpielArt spiel)
	{
		// _spiel must be set before LadeAsync, because LadeAsync reads the folder through it.
		_spiel = spiel;
		OnPropertyChanged(nameof(IstEts2));
		await LadeAsync();
	}

	#endregion

	#region Private Methoden

	/// <summary>Wählt Standard- oder ProMods-Karte und lädt die Erweiterungen dazu neu.</summary>
	private async Task WaehleKarteAsync(bool proMods)
	{
		// Picking the map that is already chosen changes nothing and skips the reload.
		if (_dienst.Wahl.ProMods == proMods) return;

		_dienst.Waehle(_dienst.Wahl with { ProMods = proMods });
		OnPropertyChanged(nameof(IstStandard));
		OnPropertyChanged(nameof(IstProMods));
		await LadeAsync();
	}

	/// <summary>Holt die Erweiterungen der gewählten Karte [MAP01].</summary>
	private async Task LadeAsync()
	{
		// Reads the folder after any Waehle call, so it follows the map choice that is now
		// current.
		string ordner = _dienst.Wahl.Ordner(_spiel);
		Kartenaufbau? aufbau = await _dienst.HoleAufbauAsync(ordner);
		IReadOnlySet<string> ausgeschaltet = _dienst.Wahl.AusIn(ordner);

		Erweiterungen.Clear();
		// If no layout is returned, the list ends up empty and HatErweiterungen is false.
		foreach (Kartenerweiterung ergaenzung in aufbau?.Erweiterungen ?? Array.Empty<Kartenerweiterung>())
		{
			// An entry starts switched on unless its key is in this folder's off set.
			Erweiterungen.Add(new Kartenerweiterungswahl(ergaenzung.Schluessel, ergaenzung.Name,
				!ausgeschaltet.Contains(ergaenzung.Schluessel), Schalte));
		}

		OnPropertyChanged(nameof(HatErweiterungen));
		OnPropertyChanged(nameof(Erweiterungstext));
	}

	/// <summary>Nimmt einen Schalter in die Wahl auf und merkt sie gleich vor.</summary>
	private void Schalte(string schluessel, bool an)
	{
		if (_stumm) return;

		// Every single toggle is stored right away, not collected for later.
		_dienst.Waehle(_dienst.Wahl.Schalte(_dienst.Wahl.Ordner(_spiel), schluessel, an));
		OnPropertyChanged(nameof(Erweiterungstext));
	}

	#endregion

	#region Private Member

	/// <summary>Der Dienst, der weiss, was verfügbar ist, und die Wahl der Karte hält [MAP01].</summary>
	private readonly IKartenquelle _dienst;

	/// <summary>Das Spiel, dem die Kartenwahl gilt.</summary>
	private SpielArt _spiel;

	/// <summary>Wahr, solange alle Schalter auf einmal gestellt werden und nicht einzeln in die
	/// Wahl schreiben sollen.</summary>
	private bool _stumm;

	#endregion
}
