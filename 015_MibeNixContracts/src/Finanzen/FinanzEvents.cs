using System;
using System.Collections.Generic;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Contracts.Finanzen;

/// <summary>Eine Buchung auf dem Konto — eine Zeile im Transaktionsbuch.</summary>
/// <param name="FromLabel">Wer bzw. was hinter dem Geld steckt.</param>
/// <param name="UeberweisungNummer">Der weitergereichte Code; nur bei einer Überweisung.</param>
/// <param name="VonName">Der wirkliche Absender; bei einer Überweisung mit Code abweichend von
/// <see cref="FromLabel"/>.</param>
/// <param name="VonIban">Die IBAN des wirklichen Absenders.</param>
/// <param name="AnName">Der Empfänger; nur bei einer Überweisung.</param>
/// <param name="AnIban">Die IBAN des Empfängers.</param>
public sealed record Buchung(
	int Id,
	long AmountCents,
	long BalanceCents,
	string Reference,
	string FromLabel,
	string Game,
	DateTime CreatedAt,
	long? NettoCents = null,
	string UeberweisungNummer = null,
	string VonName = null,
	string VonIban = null,
	string AnName = null,
	string AnIban = null)
{
	/// <summary>Ob diese Buchung über einen Überweisungscode gegangen ist — also „von“ und „an“ hat.</summary>
	public bool IstUeberweisung => !string.IsNullOrEmpty(UeberweisungNummer);

	/// <summary>Ob Absender oder Empfänger hinterlegt sind.</summary>
	public bool HatVonAn => !string.IsNullOrEmpty(VonName) || !string.IsNullOrEmpty(AnName);

	/// <summary>Der Betrag der Buchung in Euro, mit Vorzeichen.</summary>
	public decimal Betrag => AmountCents / 100m;

	/// <summary>Der Bruttolohn einer Lohnabrechnung in Euro — immer positiv, unabhängig davon, auf welcher
	/// Seite des Kontos die Buchung erscheint.</summary>
	/// <remarks>
	/// Ein Arbeitgeber sieht dieselbe Buchung mit umgekehrtem Vorzeichen — das darf die Anzeige weder
	/// gegeneinander aufrechnen noch als Verlust deuten.
	/// </remarks>
	public decimal Bruttolohn => Math.Abs(AmountCents) / 100m;

	/// <summary>Ob dies eine Lohnabrechnung ist — also je nach Sicht keine Einnahme und keine Ausgabe.</summary>
	public bool IstLohn => NettoCents is not null;

	/// <summary>Der Nettolohn — was beim Empfänger ankommt. <c>0</c>, wenn dies keine Lohnabrechnung ist.</summary>
	public decimal Nettolohn => (NettoCents ?? 0L) / 100m;

	/// <summary>Wie sich der Bruttolohn auf die einzelnen Abzüge verteilt. Leer, wenn dies keine
	/// Lohnabrechnung ist.</summary>
	public IReadOnlyList<Abzug> Aufschluesselung =>
		NettoCents is null ? Array.Empty<Abzug>() : Lohnrechner.Aufschluesseln(Bruttolohn, Nettolohn);

	/// <summary>Die Ein-Zeilen-Darstellung einer Lohnabrechnung: der Bruttolohn und das, was davon
	/// übrigbleibt.</summary>
	public string Lohnkurz => Anzeigetext.Text("{0:N2} € brutto · {1:N2} € netto", Bruttolohn, Nettolohn);

	/// <summary>Der Kontostand <strong>nach</strong> dieser Buchung.</summary>
	public decimal Stand => BalanceCents / 100m;

	/// <summary>Das <see cref="Waehrung.Zeichen">Währungszeichen</see> des Spiels, zu dem diese Buchung
	/// gehört.</summary>
	public string Zeichen => Waehrung.Zeichen(Game);

	/// <summary>Ob diese Buchung Geld auf das Konto bringt.</summary>
	public bool IstEinnahme => AmountCents > 0;

	/// <summary>Ob diese Buchung Geld kostet — Ausgabe, Abgabe, Kaufpreis.</summary>
	public bool IstAusgabe => AmountCents < 0;

	/// <summary>Der Zweck der Buchung, mit dem vereinbarten Ersatztext, wenn keiner angegeben ist.</summary>
	public string Zweck => string.IsNullOrWhiteSpace(Reference)
		? Anzeigetext.Text("Buchung")
		: Reference;

	/// <summary>Der Name der Gegenseite, oder eine leere Anzeige, wenn die Buchung keine kennt.</summary>
	public string Gegenseite => FromLabel ?? string.Empty;

	/// <summary>Der Tag der Buchung — für die Listen im Kassenbuch.</summary>
	public DateTime Tag => CreatedAt.Date;
}

/// <summary>Der Kassenbuch-Eintrag eines einzelnen Spiels — was diese Firma dort im Bestand hat.</summary>
/// <param name="EinnahmenMonatCents">Was in diesem Kalendermonat eingegangen ist.</param>
/// <param name="AusgabenMonatCents">Das Gegenstück: was in diesem Kalendermonat ausgegeben wurde.</param>
public sealed record Kontosumme(
	string Spiel,
	long StandCents,
	long EinnahmenCents,
	long AusgabenCents,
	long EinnahmenHeuteCents = 0,
	long AusgabenHeuteCents = 0,
	long EinnahmenWocheCents = 0,
	long AusgabenWocheCents = 0,
	long EinnahmenMonatCents = 0,
	long AusgabenMonatCents = 0)
{
	/// <summary>Der Kontostand in Euro.</summary>
	public decimal Stand => StandCents / 100m;

	/// <summary>Die Einnahmen seit dem Start in Euro.</summary>
	public decimal Einnahmen => EinnahmenCents / 100m;

	/// <summary>Die Ausgaben seit dem Start in Euro.</summary>
	public decimal Ausgaben => AusgabenCents / 100m;

	/// <summary>Die Einnahmen des gegebenen Zeitabschnitts. <see cref="Zeitraum.Gesamt"/> liefert wie
	/// <see cref="Einnahmen"/> die Summe seit dem Start.</summary>
	public decimal EinnahmenFuer(Zeitraum zeitraum) => zeitraum switch
	{
		Zeitraum.Heute => EinnahmenHeuteCents / 100m,
		Zeitraum.Woche => EinnahmenWocheCents / 100m,
		Zeitraum.Monat => EinnahmenMonatCents / 100m,
		_ => Einnahmen,
	};

	/// <summary>Das Gegenstück zu <see cref="EinnahmenFuer"/>, für die Ausgaben.</summary>
	public decimal AusgabenFuer(Zeitraum zeitraum) => zeitraum switch
	{
		Zeitraum.Heute => AusgabenHeuteCents / 100m,
		Zeitraum.Woche => AusgabenWocheCents / 100m,
		Zeitraum.Monat => AusgabenMonatCents / 100m,
		_ => Ausgaben,
	};
}

/// <summary>Ein Posten der Gehaltsabrechnung — eine Reisekosten-Pauschale, als Betrag und als die Gestalt,
/// in der sie ausgezahlt wird.</summary>
/// <param name="Cents">Der Betrag — in der Münze, für die die <paramref name="Ats"/>-Eigenschaft gilt.</param>
/// <param name="Ats">Ob der Betrag in ats ausgezahlt wird oder in Euro.</param>
/// <param name="Ort">Der Freitext zum Ort der Dienstreise.</param>
public sealed record Abzugsposten(DateTime Am, string Was, long Cents, bool Ats, string Ort = "")
{
	/// <summary>Der Betrag in Euro.</summary>
	public long EuroCents => Fahrtkostenregeln.InEuroCents(Cents, Ats);

	/// <summary>Der ausgezahlte Betrag: bei ats mit dem umgerechneten Euro-Betrag dahinter, sonst der
	/// eine Betrag.</summary>
	public string Betragtext => Ats
		? Fahrtkostenregeln.Betrag(Cents, true) + " (" + Fahrtkostenregeln.Betrag(EuroCents) + ")"
		: Fahrtkostenregeln.Betrag(Cents);

	/// <summary>Der Zeitpunkt als „dd.MM.yyyy HH:mm“ in Ortszeit.</summary>
	public string Zeittext => Am.ToLocalTime().ToString("dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
}
