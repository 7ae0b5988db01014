/*
 * Declares immutable data shapes: five positional records and three classes whose properties are
 * init-only, so they can be set only at construction or in an object initializer. The string and
 * array members of the classes start as "" or as empty arrays, so an instance built without them
 * holds no null there, while numbers and booleans start at zero and false. Uebertragungszusage
 * nests Uebertragungsplatz values, and the classes nest Uebertragungsposten and other element
 * types.
 */
using System;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Record equality compares all five values, so two instances with the same Id but different
/// free-slot counts are not equal.
/// </summary>
public sealed record Uebertragungsstandort(int Id, string Stadt, string Spiel, int FreieLkwplaetze, int FreieAnhaengerplaetze);

public sealed record Uebertragungsplatz(int FahrzeugId, bool Anhaenger, int NiederlassungId);

public sealed record Uebertragungswunsch(int ZielId, string Name, Uebertragungsauswahl Auswahl);

/// <summary>
/// Record equality compares the Plaetze array by reference, not by content, so two instances with
/// equal Pruefwert and element-wise equal arrays still differ unless they share one array instance.
/// </summary>
public sealed record Uebertragungszusage(string Pruefwert, Uebertragungsplatz[] Plaetze);

/// <summary>
/// The same reference comparison applies to the three string arrays, and a with-expression copies
/// only the references, so the copy shares its arrays with the original.
/// </summary>
public sealed record Uebertragungsvorschau(string[] GehtMit, string[] WirdGeloescht, string[] Schulden);

public sealed class Uebertragungsangebot
{
	/// <summary>
	/// With no initializer, Art and the long amounts below read 0.
	/// </summary>
	public int Art { get; init; }
	public string Name { get; init; } = "";
	public Uebertragungsposten[] Niederlassungen { get; init; } = Array.Empty<Uebertragungsposten>();
	public Uebertragungsposten[] Lkw { get; init; } = Array.Empty<Uebertragungsposten>();
	public Uebertragungsposten[] Anhaenger { get; init; } = Array.Empty<Uebertragungsposten>();
	public Uebertragungsposten[] Mitglieder { get; init; } = Array.Empty<Uebertragungsposten>();
	public Uebertragungsposten[] Rollen { get; init; } = Array.Empty<Uebertragungsposten>();
	public Uebertragungsposten[] Partnerschaften { get; init; } = Array.Empty<Uebertragungsposten>();
	public Uebertragungsmonat[] Fahrtmonate { get; init; } = Array.Empty<Uebertragungsmonat>();
	public long KasseEts2Cents { get; init; }
	public long KasseAtsCents { get; init; }
	public Uebertragungsschuld[] Schulden { get; init; } = Array.Empty<Uebertragungsschuld>();
	public Uebertragungsschuld[] Steuer { get; init; } = Array.Empty<Uebertragungsschuld>();
	public bool HatVersicherungen { get; init; }
	public bool HatWerbung { get; init; }
	public bool HatWebhooks { get; init; }
	public bool HatApiZugang { get; init; }
	public bool HatZiele { get; init; }
	public bool HatDlcs { get; init; }
	public long SteuerKasseEts2Cents { get; init; }
	public long SteuerKasseAtsCents { get; init; }
	public int OffeneVersicherungsantraege { get; init; }
	/// <summary>
	/// Array.Empty returns one shared zero-length instance, so callers can read Length or iterate
	/// without a null check when a property was not set.
	/// </summary>
	public string[] Sperren { get; init; } = Array.Empty<string>();
	public Uebertragungshindernis[] Hindernisse { get; init; } = Array.Empty<Uebertragungshindernis>();
}

public sealed class Uebertragungsanfrage
{
	public int Id { get; init; }
	public int VonId { get; init; }
	public string VonName { get; init; } = "";
	public int NachId { get; init; }
	public string NachName { get; init; } = "";
	public string Starter { get; init; } = "";
	/// <summary>
	/// Left unset, Zustand holds the enum's zero value, and Erstellt and Verfaellt hold
	/// DateTime.MinValue with DateTimeKind.Unspecified.
	/// </summary>
	public Uebertragungszustand Zustand { get; init; }
	public DateTime Erstellt { get; init; }
	public DateTime Verfaellt { get; init; }
	/// <summary>
	/// Hinweis is the only member declared nullable, while the other strings default to "".
	/// </summary>
	public string? Hinweis { get; init; }
	public string Pruefwert { get; init; } = "";
	public string[] GehtMit { get; init; } = Array.Empty<string>();
	public string[] WirdGeloescht { get; init; } = Array.Empty<string>();
	public string[] Schulden { get; init; } = Array.Empty<string>();
	public string[] Sperren { get; init; } = Array.Empty<string>();
	public Uebertragungsposten[] BrauchenPlatz { get; init; } = Array.Empty<Uebertragungsposten>();
	public Uebertragungsstandort[] Zielstandorte { get; init; } = Array.Empty<Uebertragungsstandort>();
}

public sealed class Uebertragungslage
{
	/// <summary>
	/// An instance created with no initializer has Gesperrt false and every count zero.
	/// </summary>
	public bool Gesperrt { get; init; }
	public int LaufendeFahrten { get; init; }
	public int NichtAbgerechneteFahrten { get; init; }
	public int FahrzeugeInWerkstatt { get; init; }
	public int OffeneWerkstattauftraege { get; init; }
	public int OffeneFahrauftraege { get; init; }
	public int OffeneTeilebestellungen { get; init; }
	public int OffeneLeerfahrten { get; init; }
	public int OffeneBuslinien { get; init; }
	public int OffeneInhaberwechsel { get; init; }
	public int OffeneRollenwechsel { get; init; }
	public int OffeneNamensantraege { get; init; }
	public int OffeneGeteilteTouren { get; init; }
	public int AndereAnfragen { get; init; }
}
