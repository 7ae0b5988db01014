/*
 * Works out what the branch screen shows and allows, company by company, from each access's
 * rights, service and account balance, and derives the flags and texts for buying, renting, number
 * plates and adding the truck currently being driven. Most members are computed properties, so
 * after a change the screen only sees new values once the matching property names are announced by
 * hand: MeldeGuthaben covers the balance, AufRechte the rights, and MeldeAufnahme the telemetry.
 * AufRechte also rebuilds every branch card through Baue, because each card copies its rights
 * flags when it is created. The purchase checks all depend on the selected vehicle, the target
 * branch and the number plate.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Spedition;
using Schildmuster = MibeNix.Contracts.Karte.Kennzeichenmuster;

namespace MibeNix.Niederlassungen;

/*
	Die Fahrzeuge jeder Niederlassung, ihr Stellplatzstand und ein
	Fahrzeugkauf.
*/
public sealed partial class NiederlassungenViewModel : ObservableObject, ISeitenabschied, IStandortseite
{
	private INiederlassungsrechte Rechte(Firmenart art) => Zugang(art).Rechte;

	private INiederlassungsdienst Dienst(Firmenart art) => Zugang(art).Dienst;

	private Firmenart ArtVon(Fahrzeugzeile fahrzeug) => Zugang(fahrzeug.Herkunft).Art;

	private Firmenart ArtVon(Kauffahrzeug fahrzeug) => Zugang(fahrzeug.Herkunft).Art;

	/// <summary>
	/// If no card of mine has this id, the company kind of the first access in the group is used
	/// instead.
	/// </summary>
	private Firmenart ArtVonNiederlassung(int id) =>
		Meine.FirstOrDefault(karte => karte.Id == id)?.Art ?? _verbund.Erster.Art;

	/// <summary>
	/// With more than one company kind, only the branches of the company currently buying are
	/// offered.
	/// </summary>
	private IEnumerable<Niederlassungskarte> Standortkarten =>
		Gemischt ? Meine.Where(karte => karte.Art == Kaufzugang.Art) : Meine;

	// Guthaben und Fuhrparkgrenze hängen an der laufenden Firma.
	private decimal Konto(Firmenart art) => _konten.GetValueOrDefault(art);

	/// <summary>
	/// Picks whose balance is meant by the open sheet. The vehicle sheet uses its open vehicle, and
	/// the dealer sheet uses the selected offer, then the remembered dealer kind, then the
	/// location's kind. The purchase sheet uses the buying access, and no sheet gives null. An open
	/// vehicle sheet without a vehicle falls through to the later checks.
	/// </summary>
	private Firmenart? Kontext =>
		IstBlattFahrzeug && OffenesFahrzeug is { } fahrzeug ? ArtVon(fahrzeug) :
		IstBlattHaendler ? GewaehltesFahrzeug is { } kauf ? ArtVon(kauf) : _haendlerart ?? Standortzugang.Art :
		IstBlattKauf ? Kaufzugang.Art : null;

	private Firmenart Kontoart => Kontext ?? Standortzugang.Art;

	public decimal Guthaben => Konto(Kontoart);

	private void Zahle(Firmenart art, decimal betrag)
	{
		// Nothing stops the balance going below zero. For example, 50000 less 12000 stores 38000
		// and updates every card and bound text.
		_konten[art] = Konto(art) - betrag;
		MeldeGuthaben();
	}

	private void MeldeGuthaben()
	{
		foreach (Niederlassungskarte karte in Meine)
			karte.Guthaben = Konto(karte.Art);
		// These names are computed from the balance but have no setter of their own, so they must
		// be announced here.
		foreach (string name in new[] { "Guthaben", "Guthabentext", "KannFahrzeugKaufen", "KannMieten", "FuhrparkHinweis", "KannKaufen", "Kontodanach", "KaufKontodanach" })
			OnPropertyChanged(name);
	}

	private void AktualisiereKontext()
	{
		SammleZiele();
		SammleFahrer();
		MeldeGuthaben();
	}

	/// <summary>
	/// Each card copies the rights for its own kind when it is built. It stays stale until
	/// AufRechte builds it again.
	/// </summary>
	private Niederlassungskarte Baue(Niederlassungszeile zeile, Firmenart art)
	{
		Firmenzugang zugang = Zugang(art);
		INiederlassungsrechte rechte = zugang.Rechte;
		Niederlassungskarte karte = new(zeile, rechte.DarfEntfernen, rechte.DarfFuhrparkSehen, zugang.Bus)
		{
			ZeigeFirmenschild = Gemischt,
			DarfAusbauen = rechte.DarfAnlegen,
			DarfKaufen = rechte.DarfKaufen,
			DarfFirmaNachtragen = rechte.DarfAnlegen,
			DarfLkwKaufen = KannLkwHolen(rechte),
			DarfAnhaengerKaufen = rechte.Darf(Recht.KaufenAnhaenger) && !zugang.Bus,
			DarfReparieren = rechte.DarfReparieren,
			Guthaben = Konto(zugang.Art)
		};
		// Fire-and-forget: HoleFirmenwahlAsync catches its own errors and puts them in Fehler.
		if (karte.FirmaFehlt)
			_ = HoleFirmenwahlAsync(karte);
		return karte;
	}

	private async Task HoleFirmenwahlAsync(Niederlassungskarte karte)
	{
		// Skips the call if choices are already loaded or the card already has a company.
		if (karte.Firmenwahl.Count > 0 || !karte.FirmaFehlt) return;
		try
		{
			Kauffirma[] firmen = await Dienst(karte.Art).FirmenAsync(karte.Zeile.Spiel, karte.Stadt);
			// Checked again after the await, because a company may have been set while the request
			// ran.
			if (!karte.FirmaFehlt) return;
			karte.Firmenwahl.Clear();
			foreach (Kauffirma firma in firmen)
				karte.Firmenwahl.Add(firma);
		}
		catch (Exception fehler)
		{
			Fehler = fehler.Message;
		}
	}

	[RelayCommand]
	private async Task TrageFirmaNachAsync(Niederlassungskarte? karte)
	{
		// Runs only for a card that reports it can save and has a company chosen. FirmaLaedt is
		// reset in finally even if the call fails.
		if (karte is not { KannFirmaSpeichern: true } zeile) return;
		Kauffirma? firma = zeile.GewaehlteFirma;
		if (firma is null) return;
		zeile.FirmaLaedt = true;
		Fehler = "";
		try
		{
			Firmenart art = zeile.Art;
			Niederlassungszeile[] ergebnis = await Dienst(zeile.Art).FirmaNachtragenAsync(zeile.Id, firma.Kennung);
			// The returned rows replace those of this company kind, then countries, filter and
			// targets are gathered again from them.
			Uebernimm(art, ergebnis);
			SammleLaender();
			Siebe();
			SammleZiele();
			_meldungen.Erfolg(Uebersetzung.Text("{0}: {1} eingetragen. Laufende Fahrten werden jetzt nachgetragen.", zeile.Stadt, firma.Name));
		}
		catch (Exception fehler)
		{
			Fehler = fehler.Message;
			_meldungen.Fehler(fehler.Message);
		}
		finally
		{
			zeile.FirmaLaedt = false;
		}
	}

	private void AufRechte()
	{
		// Every property derived from rights is announced, including titles and wording that
		// depend on bus or truck access.
		foreach (string name in new[]
		{
			"DarfSehen", "DarfAnlegen", "DarfEntfernen", "DarfFuhrpark", "DarfBearbeiten", "DarfAnhaengerBearbeiten", "DarfVerkaufen",
			"DarfLkwVerkaufen", "DarfAnhaengerVerkaufen", "DarfKaufen", "DarfLkwKaufen", "DarfAnhaengerKaufen", "ZeigeHandel", "DarfReparieren", "DarfFuhrparkSehen",
			"DarfModLkwAufnehmen", "ZeigeAufnahme", "ZeigeGefahrenen", "GefahrenerBekannt", "SpielFehlt",
			"DarfOffenesBearbeiten", "DarfOffenesZuweisen", "DarfOffenesVerkaufen", "DarfOffenesAbloesen", "ZeigeOffenWerkstatt", "Fahrzeugwort", "Haendlertitel", "Gemischt", "ZeigeKaufartwahl"
		})
			OnPropertyChanged(name);
		// Rows and kinds are kept so the cards can be rebuilt with the new rights. The selection
		// is restored by id, or falls back to the first card, or to null when there are none.
		List<(Niederlassungszeile Zeile, Firmenart Art)> bisher =
			Meine.Select(karte => (karte.Zeile, karte.Art)).ToList();
		int? gewaehlt = Gewaehlte?.Id;
		Meine.Clear();
		foreach ((Niederlassungszeile zeile, Firmenart art) in bisher)
			Meine.Add(Baue(zeile, art));
		Gewaehlte = Meine.FirstOrDefault(karte => karte.Id == gewaehlt) ?? Meine.FirstOrDefault();
		// Without the right to see any branch, the city list is emptied and the open sheet is
		// closed instead of loading.
		if (!DarfSehen)
		{
			Staedte.Clear();
			SchliesseBlatt();
		}
		else LadeAsync();
	}

	public bool DarfSehen => Irgendwo(rechte => rechte.DarfSehen);

	public bool DarfAnlegen => Irgendwo(rechte => rechte.DarfAnlegen);

	public bool DarfEntfernen => Irgendwo(rechte => rechte.DarfEntfernen);

	public bool DarfFuhrpark => Irgendwo(rechte => rechte.DarfFuhrpark);

	public bool DarfBearbeiten =>
		Irgendwo(rechte => rechte.DarfFuhrpark ||
			rechte.Darf(Recht.AnhaengerBearbeiten));

	public bool DarfAnhaengerBearbeiten =>
		Irgendwo(rechte => rechte.Darf(Recht.AnhaengerBearbeiten));

	public bool DarfLkwKaufen => Irgendwo(KannLkwHolen);

	/// <summary>
	/// Buying or renting either counts as being able to get a truck.
	/// </summary>
	private static bool KannLkwHolen(INiederlassungsrechte rechte) =>
		rechte.Darf(Recht.KaufenLkw) || rechte.Darf(Recht.MietenLkw);

	/// <summary>
	/// True when the access may rent a truck but not buy one, so the vehicle can only be for the
	/// user themselves.
	/// </summary>
	private static bool NurFuerMich(INiederlassungsrechte rechte) =>
		!rechte.Darf(Recht.KaufenLkw) && rechte.Darf(Recht.MietenLkw);

	public bool DarfAnhaengerKaufen =>
		_verbund.Zugaenge.Any(zugang => zugang.Rechte.Darf(Recht.KaufenAnhaenger) && !zugang.Bus);

	/// <summary>
	/// All() on an empty access list is true, so no accesses count as a bus company.
	/// </summary>
	public bool ImBusunternehmen => _verbund.Zugaenge.All(zugang => zugang.Bus);
	public bool ZeigeSpielwahl => !ImBusunternehmen;

	private bool KaeuftBusse => _verbund.Zugaenge.Any(zugang => zugang.Bus && KannLkwHolen(zugang.Rechte));

	private bool KaeuftLkw => _verbund.Zugaenge.Any(zugang => !zugang.Bus && KannLkwHolen(zugang.Rechte));

	/// <summary>
	/// Both kinds give "LKW und Busse", only buses gives "Bus", and trucks or any non-bus access
	/// gives "LKW". The final "Bus" is reached only when every access is a bus company and none of
	/// them can get vehicles.
	/// </summary>
	public string Fahrzeugwort => KaeuftBusse && KaeuftLkw ? Uebersetzung.Text("LKW und Busse") :
		KaeuftBusse ? Uebersetzung.Text("Bus") : KaeuftLkw || !ImBusunternehmen ? Uebersetzung.Text("LKW") : Uebersetzung.Text("Bus");

	public string Startplaetzetext => Kaufzugang.Bus
		? Uebersetzung.Text("3 Stellplätze für Busse")
		: Uebersetzung.Text("3 Stellplätze für LKW und Anhänger");

	public bool DarfLkwVerkaufen => Irgendwo(rechte => rechte.Darf(Recht.VerkaufenLkw));

	public bool DarfAnhaengerVerkaufen => Irgendwo(rechte => rechte.Darf(Recht.VerkaufenAnhaenger));

	// Was die Mannschaft nicht kaufen oder verkaufen darf, braucht auch
	// keinen Abschnitt.
	public bool ZeigeHandel => DarfVerkaufen || DarfKaufen;

	public bool DarfReparieren => Irgendwo(rechte => rechte.DarfReparieren);

	public bool DarfFuhrparkSehen => Irgendwo(rechte => rechte.DarfFuhrparkSehen);
	public bool DarfKaufen => Irgendwo(rechte => rechte.DarfKaufen);

	public bool DarfVerkaufen => Irgendwo(rechte => rechte.DarfVerkaufen);

	public static string Markenname(string marke) =>
		marke == AlleMarken ? Uebersetzung.Text(AlleMarken) : marke;

	public bool KaufeLkw
	{
		// Setting false changes nothing; only switching trailers off through true has an effect.
		get => !KaufeAnhaenger;
		set { if (value) KaufeAnhaenger = false; }
	}

	public string Haendlertitel => KaufeAnhaenger ? Uebersetzung.Text("Anhänger kaufen") :
		KaeuftBusse && KaeuftLkw ? Uebersetzung.Text("LKW und Busse kaufen oder mieten") :
		KaeuftBusse ? Uebersetzung.Text("Bus kaufen oder mieten") : KaeuftLkw || !ImBusunternehmen ? Uebersetzung.Text("LKW kaufen oder mieten") : Uebersetzung.Text("Bus kaufen oder mieten");

	public bool ZeigeKonfigurator => GewaehltesFahrzeug is not null;

	public bool IstMietbar => GewaehltesFahrzeug is { IstAnhaenger: false } fahrzeug
		&& KannLkwHolen(Rechte(ArtVon(fahrzeug)));

	public string Kaufpreistext => GewaehltesFahrzeug?.Preistext ?? "";

	/// <summary>
	/// Can go negative. A balance of 40000 and a price of 55000 shows -15,000 and the currency
	/// sign.
	/// </summary>
	public string Kontodanach => GewaehltesFahrzeug is { } fahrzeug
		? $"{Guthaben - fahrzeug.Preis:N0} {fahrzeug.Zeichen}" : "";

	public bool HatZiel => GewaehltesZiel is not null;

	public string Zielland => Laenderkennung.Kuerzel(GewaehltesZiel?.Land, GewaehltesZiel?.Spiel == 1);
	public string Kennzeichenmuster => Schildmuster.Beispiel(Zielland);

	public string Kennzeichenhinweis => GewaehltesZiel is { } zeile
		? Uebersetzung.Text("Schild aus {0}. Bei deutschen Schildern setzt der Bindestrich die Plaketten.",
			zeile.Land ?? Stadtanzeige.Name(zeile.Stadt))
		: Uebersetzung.Text("Das Schild richtet sich nach dem Land der Niederlassung.");
	/// <summary>
	/// Plates made only of spaces count as empty.
	/// </summary>
	public bool KennzeichenLeer => Kennzeichen.Trim().Length == 0;

	// Das eingegebene Schild, und solange noch keines steht, ein Beispiel
	// für ein frisches in genau diesem Land.
	public string Schildvorschau => KennzeichenLeer ? Kennzeichenmuster : Kennzeichen;

	/// <summary>
	/// For trailers the trailer editing right decides. For trucks, the fleet right is needed and
	/// the access must be allowed to buy, so the driver choice never shows together with
	/// ZeigeKaufFuerMich.
	/// </summary>
	public bool ZeigeKaufFahrer => GewaehltesFahrzeug is { } fahrzeug
		&& Rechte(ArtVon(fahrzeug)) is var rechte
		&& (fahrzeug.IstAnhaenger ? rechte.Darf(Recht.AnhaengerBearbeiten)
			: rechte.DarfFuhrpark && !NurFuerMich(rechte));

	public bool ZeigeKaufFuerMich => GewaehltesFahrzeug is { IstAnhaenger: false } fahrzeug
		&& NurFuerMich(Rechte(ArtVon(fahrzeug)));

	/// <summary>
	/// Collects every non-empty plate on all my branches so that a suggestion does not repeat one.
	/// </summary>
	private IEnumerable<string> VergebeneKennzeichen() => Meine.SelectMany(karte => karte.Zeile.AlleFahrzeuge)
		.Select(fahrzeug => fahrzeug.Kennzeichen ?? "").Where(schild => schild.Length > 0);

	[RelayCommand(CanExecute = nameof(HatZiel))]
	private void SchlageKennzeichenVor() =>
		Kennzeichen = Schildmuster.Vorschlag(Zielland, VergebeneKennzeichen(), Random.Shared);

	public string FuhrparkHinweis =>
		Fuhrparkregeln.Kaufhinweis(Guthaben, GewaehltesFahrzeug, GewaehltesZiel, Kennzeichen, DarfUeberGrenze);

	/// <summary>
	/// Uses the rights of the selected vehicle's company, or of the location access when no vehicle
	/// is selected.
	/// </summary>
	private bool DarfUeberGrenze => (GewaehltesFahrzeug is { } fahrzeug
		? Rechte(ArtVon(fahrzeug)) : Standortzugang.Rechte).Darf(Recht.GrenzenUeberschreiten);

	public string Miethinweis => GewaehltesFahrzeug is { IstAnhaenger: false } fahrzeug
		? Mietregeln.Hinweis(fahrzeug.Preis, fahrzeug.Zeichen) : "";

	/// <summary>
	/// Shared check for buying and renting: the right for this vehicle kind, not loading, a target
	/// branch, an accepted plate, and either a free space for trucks or trailers there or the right
	/// to exceed the limit.
	/// </summary>
	private bool Grundlagen => GewaehltesFahrzeug is { } fahrzeug
		&& (fahrzeug.IstAnhaenger ? Rechte(ArtVon(fahrzeug)).Darf(Recht.KaufenAnhaenger) : KannLkwHolen(Rechte(ArtVon(fahrzeug))))
		&& !Laedt && GewaehltesZiel is { } zeile
		&& Fuhrparkregeln.KennzeichenGeht(Kennzeichen)
		&& (DarfUeberGrenze || Fuhrparkregeln.PlatzFrei(zeile, fahrzeug.IstAnhaenger));

	public bool KannFahrzeugKaufen => Grundlagen && GewaehltesFahrzeug is { } fahrzeug
		&& Fuhrparkregeln.Bezahlbar(Guthaben, fahrzeug);

	/// <summary>
	/// The balance only has to cover one week's rent, not the purchase price.
	/// </summary>
	public bool KannMieten => Grundlagen && GewaehltesFahrzeug is { IstAnhaenger: false } fahrzeug
		&& Guthaben >= Mietregeln.Wochenmiete(fahrzeug.Preis);

	public string Fahrzeugbeschriftung => GewaehltesFahrzeug is { } fahrzeug
		? Uebersetzung.Text("Kaufen  {0}", fahrzeug.Preistext)
		: Uebersetzung.Text("Kaufen");

	public string Mietbeschriftung => GewaehltesFahrzeug is { IstAnhaenger: false } fahrzeug
		? Uebersetzung.Text("Mieten  {0:N0} {1} je Woche", Mietregeln.Wochenmiete(fahrzeug.Preis), fahrzeug.Zeichen)
		: Uebersetzung.Text("Mieten");

	// Die Aufnahme holt den Lkw, auf dem der Fahrer gerade sitzt.
	private void AufGefahrenenLkw(TelemetrieStand stand)
	{
		string name = Fahrzeugname(stand);
		// Telemetry may report the same truck repeatedly, so the notifications run only when the
		// composed name changes.
		if (name == _zuletztGesehen) return;
		_zuletztGesehen = name;
		MeldeAufnahme();
	}

	private void MeldeAufnahme()
	{
		OnPropertyChanged(nameof(GefahrenerLkw));
		OnPropertyChanged(nameof(ZeigeAufnahme));
		OnPropertyChanged(nameof(ZeigeGefahrenen));
		OnPropertyChanged(nameof(GefahrenerBekannt));
		OnPropertyChanged(nameof(SpielFehlt));
		OnPropertyChanged(nameof(Aufnahmetext));
		OnPropertyChanged(nameof(Bekannttext));
		// The commands' enabled state depends on these same values, so it has to be refreshed too.
		AufnehmenCommand.NotifyCanExecuteChanged();
		UebernehmeGefahrenenCommand.NotifyCanExecuteChanged();
		NimmGefahrenenAufCommand.NotifyCanExecuteChanged();
	}

	/// <summary>
	/// Trims both parts and leaves out empty ones, so "A " and " B" give "A B", and two empty parts
	/// give "".
	/// </summary>
	private static string Fahrzeugname(TelemetrieStand stand) =>
		string.Join(" ", new[] { stand.LkwMarke.Trim(), stand.LkwName.Trim() }.Where(teil => teil.Length > 0));

	public string GefahrenerLkw => Fahrzeugname(_lkw.Stand);

	private bool GefahrenerImKatalog => _alleLkw.Any(fahrzeug =>
		LkwZuordnung.Passt(_lkw.Stand.LkwMarke, _lkw.Stand.LkwName, fahrzeug.Marke, fahrzeug.Modell));

	// Aufnehmen gilt nur für das Spiel, in dem der Lkw gerade unterwegs ist.
	private bool GefahrenerImSpiel => GefahrenerLkw.Length > 0 && (_lkw.Stand.IstAts != false ? 1 : 0) == Spiel;

	/// <summary>
	/// Without a truck access this is false.
	/// </summary>
	public bool DarfModLkwAufnehmen => Lkwzugang?.Rechte.DarfModLkwAufnehmen ?? false;

	public bool ZeigeAufnahme => !KaufeAnhaenger && DarfModLkwAufnehmen;
	/// <summary>
	/// ZeigeGefahrenen and GefahrenerBekannt exclude each other by the catalog match, and both are
	/// false while driving a bus.
	/// </summary>
	public bool ZeigeGefahrenen => ZeigeAufnahme && GefahrenerImSpiel && !_lkw.Stand.ImBus && !GefahrenerImKatalog;
	public bool GefahrenerBekannt => ZeigeAufnahme && GefahrenerImSpiel && !_lkw.Stand.ImBus && GefahrenerImKatalog;
	public bool SpielFehlt => ZeigeAufnahme && !GefahrenerImSpiel;
	public string Aufnahmetext => ZeigeGefahrenen ? GefahrenerLkw : "";
	public string Bekannttext => GefahrenerBekannt
		? Uebersetzung.Text("Du sitzt gerade in einem {0}. Der steht schon in der Kaufliste.", GefahrenerLkw) : "";
	public string Aufnahmehinweis => Modfahrzeugregeln.Hinweis;
	public int NameMaximum => 60;
	public int Eigennamemaximum => 64;

	/// <summary>
	/// Built fresh on every read from the cleaned make and model fields.
	/// </summary>
	private Fahrzeugaufnahme Aufnahmewunsch => new(Spiel,
		Modfahrzeugregeln.Saeubere(ModMarke), Modfahrzeugregeln.Saeubere(ModModell));

	[RelayCommand(CanExecute = nameof(ZeigeGefahrenen))]
	private void UebernehmeGefahrenen()
	{
		ModMarke = Modfahrzeugregeln.Saeubere(_lkw.Stand.LkwMarke);
		ModModell = Modfahrzeugregeln.Saeubere(_lkw.Stand.LkwName);
	}

	private bool KannGefahrenenAufnehmen => ZeigeGefahrenen && !Laedt;

	[RelayCommand(CanExecute = nameof(KannGefahrenenAufnehmen))]
	private async Task NimmGefahrenenAufAsync()
	{
		UebernehmeGefahrenen();
		// The fields are always filled from telemetry, but the truck is added only if the cleaned
		// values raise no objection. Otherwise the fields stay filled for editing.
		if (KannAufnehmen) await AufnehmenAsync();
	}

	public bool KannAufnehmen => ZeigeAufnahme && !Laedt && Modfahrzeugregeln.Beanstandung(Aufnahmewunsch) is null;
}
