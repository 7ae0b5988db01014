/*
 * Per-trip data for bot analysis with display texts: Titel gives start, route and duration, Werte
 * the measurements, and Notiz the verdict. Missing measurements stay null and print as
 * "unbekannt". Numbers use a comma decimal separator regardless of the current culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace MibeNix.Contracts.Companies;

public sealed class Botfahrt
{
    public int Id { get; init; }
    public string Von { get; init; } = "";
    public string Nach { get; init; } = "";
    public DateTime Gestartet { get; init; }
    public int Minuten { get; init; }

    public float StreckeKm { get; init; }

    public double? LenkStreuung { get; init; }
    public double? OhneEingabeProzent { get; init; }
    public int? LaengsteRuheSek { get; init; }
    public double? Taktwert { get; init; }

    public Botgeraeteart Geraeteart { get; init; }

    public bool Ausgenommen { get; init; }

    public double? TempomatProzent { get; init; }

    public int Punkte { get; init; }

    public DateTime GestartetOrt => DateTime.SpecifyKind(Gestartet, DateTimeKind.Utc).ToLocalTime();

    public string Titel =>
        $"{GestartetOrt:dd.MM.yyyy HH:mm} · {(Von.Length > 0 ? Von : "?")} nach {(Nach.Length > 0 ? Nach : "?")}" +
        $" · {Auffaelligkeitsregeln.Dauer(Minuten)}";

    public string Werte =>
        $"Lenkung {Zahl(LenkStreuung, "0.000")} · ohne Eingabe {Zahl(OhneEingabeProzent, "0", " %")} · " +
        $"längste Ruhe {Ruhe} · Takt {Zahl(Taktwert, "0.000")}";

    public string Ruhe =>
        LaengsteRuheSek is int sek ? Auffaelligkeitsregeln.Dauer(sek / 60) : "unbekannt";

    public string Notiz =>
        Ausgenommen ? "Panne oder Eingriff aktiv, nicht gewertet" :
        Gruende.Count == 0 ? "unauffällig" :
        string.Join(", ", Gruende);

    public IReadOnlyList<string> Gruende { get; init; } = [];

    private static string Zahl(double? wert, string format, string zusatz = "") =>
        wert is null
            ? "unbekannt"
            : wert.Value.ToString(format, Zahlenschreibweise) + zusatz;

    /// <summary>
    /// Only the separators are set and all else keeps invariant defaults, so 0.1234 with "0.000"
    /// gives "0,123".
    /// </summary>
    private static readonly System.Globalization.NumberFormatInfo Zahlenschreibweise =
        new() { NumberDecimalSeparator = ",", NumberGroupSeparator = "." };
}
