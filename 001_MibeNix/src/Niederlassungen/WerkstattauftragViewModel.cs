/*
 * Holds the draft of one workshop order for a single vehicle at one branch before it is issued.
 * The constructor turns the suggestions from Werkstattauftragsregeln into selectable items, each
 * priced against the branch's stock. Cost, hours and the issue check are derived from the selected
 * items and the internal or external choice. Any change to an item, or to the Extern flag, goes
 * through Melde, which re-raises every derived property.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;


using MibeNix.Niederlassungen;
using MibeNix.Bausteine;
using MibeNix.Contracts.Karte;

using MibeNix.Contracts.Niederlassungen;

using MibeNix.Contracts.Wartung;

namespace MibeNix.Niederlassungen;

/// <summary>Der Werkstattauftrag einer Niederlassung vor dem Erteilen.</summary>
public sealed partial class WerkstattauftragViewModel : ObservableObject
{
	/// <summary>
	/// Rights fixed at construction; _darfPruefen also decides which suggestions become items at
	/// all.
	/// </summary>
	private readonly bool _darfErteilen;
	private readonly bool _darfPruefen;

	[ObservableProperty]
	private bool _extern;

	/// <summary>
	/// Filled once in the constructor; items are never added or removed later, so NichtsZuTun does
	/// not change.
	/// </summary>
	public ObservableCollection<Werkstattpostenwahl> Posten { get; } = new();

	public WerkstattauftragViewModel(Fahrzeugzeile fahrzeug,
		Niederlassungszeile niederlassung, bool darfErteilen, bool darfPruefen)
	{
		Fahrzeug = fahrzeug;
		Niederlassung = niederlassung;
		_darfErteilen = darfErteilen;
		_darfPruefen = darfPruefen;
		// Stock per part; ToDictionary throws if the branch lists the same part twice.
		var lager = niederlassung.Lager.ToDictionary(k => k.Teil, k => k.Bestand);
		foreach (var vorschlag in Werkstattauftragsregeln.Vorschlaege(fahrzeug, DateTime.UtcNow))
		{
			// Inspection suggestions are dropped entirely without the inspection right, not just
			// left unselectable.
			if (!_darfPruefen && Werkstattauftragsregeln.IstPruefung(vorschlag.Art))
				continue;
			// Parts missing from the stock get 0; suggestions without a part also get 0.
			var posten = new Werkstattpostenwahl(vorschlag, vorschlag.Teil is { } teil ? lager.GetValueOrDefault(teil) : 0, niederlassung.Spiel == 1);
			// Each item's change, such as toggling Gewaehlt, triggers a recompute of all totals.
			posten.PropertyChanged += (_, _) => Melde();
			Posten.Add(posten);
		}
	}

	public Fahrzeugzeile Fahrzeug { get; }
	public Niederlassungszeile Niederlassung { get; }
	public string Titel => Fahrzeug.Anzeigename;

	public string Untertitel => Uebersetzung.Text("{0} · Werkstatt {1} · {2} Plätze belegt", Fahrzeug.Kennzeichentext,
		Stadtanzeige.Name(Niederlassung.Stadt),
		Niederlassung.Werkstattplatztext);

	/// <summary>Nichts zu tun, wenn kein Posten vorgeschlagen ist.</summary>
	public bool NichtsZuTun => Posten.Count == 0;

	/// <summary>Intern ist der Standard.</summary>
	public bool Intern
	{
		get => !Extern;
		set
		{
			// Setting false is ignored, so only the side being set true changes Extern; Fremd
			// works the same way.
			if (value) Extern = false;
		}
	}

	/// <summary>Extern arbeitet in der fremden Werkstatt.</summary>
	public bool Fremd
	{
		get => Extern;
		set
		{
			if (value) Extern = true;
		}
	}

	private IEnumerable<Werkstattpostenwahl> Gewaehlte => Posten.Where(p => p.Gewaehlt);

	/// <summary>Währung der Niederlassung.</summary>
	public string Zeichen => Niederlassung.Spiel == 1 ? "$" : "€";

	/// <summary>Aus dem eigenen Lager kommen die Teile zum Einkaufspreis, fehlende
	/// werden mitbestellt. Die fremde Werkstatt bringt sie mit.</summary>
	public decimal Kosten => Extern ? Gewaehlte.Sum(p => p.Vorschlag.PreisExtern) : Gewaehlte.Sum(p => p.Vorschlag.PreisIntern) + Mitbestellkosten;

	/// <summary>Die Bestellung der Teile, die das Lager dieser Niederlassung nicht
	/// hergibt.</summary>
	private decimal Mitbestellkosten
	{
		get
		{
			var summe = 0m;
			// Groups the selected items that need a part by that part. Every item of one part got
			// the same stock value, so First().Bestand stands for the group. Example: three
			// selected items need part X and the stock holds 1, so 3 - 1 = 2 units are charged at
			// Mitbestellpreis(X).
			foreach (var gruppe in Gewaehlte.Where(p => p.BrauchtTeil).GroupBy(p => p.Vorschlag.Teil))
				if (gruppe.Key is { } teil)
				{
					var fehlend = gruppe.Count() - gruppe.First().Bestand;
					if (fehlend > 0)
						summe += fehlend * Werkstattauftragsregeln.Mitbestellpreis(teil);
				}
			return summe;
		}
	}

	public int Stunden
	{
		get
		{
			var volleDauer = Gewaehlte.Sum(p => p.Vorschlag.Stunden);
			// With nothing selected the result is 0 without calling ExternDauer.
			if (volleDauer == 0)
				return 0;
			return Extern ? Werkstattauftragsregeln.ExternDauer(volleDauer) : volleDauer;
		}
	}

	public string Kostentext => $"{Kosten:N0} {Zeichen}";
	public string Stundentext => Werkstattauftragsregeln.Stundentext(Stunden);

	/// <summary>Der Ablauf: der Auftrag wartet auf einen Mechaniker; ein fremder
	/// beginnt sofort und bringt die Teile mit.</summary>
	public string Ablauftext => Extern
		? Uebersetzung.Text("Die fremde Werkstatt fängt sofort an, braucht die halbe Zeit und nimmt 60 Prozent Aufschlag. Teile bringt sie mit.")
		: Uebersetzung.Text("Der Auftrag wartet, bis ein Mechaniker ihn übernimmt. Dann belegt das Fahrzeug einen Werkstattplatz, und die Zeit läuft auf der Spieluhr. Teile kommen aus dem Lager dieser Niederlassung, was fehlt, wird mit 20 Prozent Aufschlag mitbestellt.");

	/// <summary>Prüfposten verlangen das Prüfrecht.</summary>
	private bool BrauchtPruefrecht => Gewaehlte.Any(p => Werkstattauftragsregeln.IstPruefung(p.Vorschlag.Art));

	/// <summary>Ob erteilt werden darf, unabhängig vom Inhalt.</summary>
	public bool DarfErteilen => _darfErteilen;

	/// <summary>
	/// An inspection item among the selection also needs the inspection right; missing rights do
	/// not show up in Sperrgrund.
	/// </summary>
	public bool KannErteilen => Gewaehlte.Any() && _darfErteilen && (!BrauchtPruefrecht || _darfPruefen);

	/// <summary>
	/// Only an empty selection yields a reason; other blocks leave it empty.
	/// </summary>
	public string Sperrgrund => Gewaehlte.Any() ? "" : Uebersetzung.Text("Wähle mindestens einen Posten.");

	public bool ZeigeSperrgrund => Sperrgrund.Length > 0;

	/// <summary>
	/// Built anew on each read from the current selection, as an array snapshot.
	/// </summary>
	public Werkstattauftragswunsch Wunsch => new(Fahrzeug.Id, Fahrzeug.IstAnhaenger, Extern,
		Gewaehlte.Select(p => new Werkstattpostenwunsch(p.Vorschlag.Art, p.Vorschlag.SchadenId)).ToArray());

	/// <summary>
	/// Raised for every derived value at once rather than tracking which one changed.
	/// </summary>
	private void Melde()
	{
		OnPropertyChanged(nameof(Intern));
		OnPropertyChanged(nameof(Fremd));
		OnPropertyChanged(nameof(Kosten));
		OnPropertyChanged(nameof(Stunden));
		OnPropertyChanged(nameof(Kostentext));
		OnPropertyChanged(nameof(Stundentext));
		OnPropertyChanged(nameof(Ablauftext));
		OnPropertyChanged(nameof(KannErteilen));
		OnPropertyChanged(nameof(Sperrgrund));
		OnPropertyChanged(nameof(ZeigeSperrgrund));
	}

	/// <summary>
	/// Called by the toolkit-generated Extern setter after the value changes.
	/// </summary>
	partial void OnExternChanged(bool value) => Melde();
}
