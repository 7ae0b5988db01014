using System;

namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Der Planungsstand des aktiven Auftrags aus Spielsicht: die beiden nächsten Etappen, der Ladefortschritt,
/// die Fälligkeit, die Ziele der Fahrt, der Erkennungsstand und die Kette der noch offenen Fahrten.
/// </summary>
public sealed record Dispoplan(
    int AuftragId, int Spiel, string Fracht, string Strecke,
    Etappe? Jetzt, Etappe? Danach, decimal TonnenGefahren, decimal? Tonnen, DateTime? FaelligAm, bool Begonnen,
    Zielpunkt[] Ziele, bool Eigenstaendig = false,
    Fahrterkennungsstand Erkennung = Fahrterkennungsstand.Keine, string Erkennungstext = "",
    Planfahrt[]? Kette = null)
{
    /// <summary>
    /// Kein Plan: ohne Auftrag, ohne Etappen und ohne Ziele.
    /// </summary>
    public static readonly Dispoplan Keiner = new(0, 0, "", "", null, null, 0, null, null, false, []);

    /// <summary>Der nächste Haltepunkt des Plans: das Ziel, das die nächste Etappe benennt.</summary>
    public string Jetzttext => Jetzt?.Halt ?? "";

    /// <summary>Der Haltepunkt der Folge-Etappe; ohne eine der Hinweis, was danach geschieht.</summary>
    public string Danachtext => Danach?.Halt ?? (Eigenstaendig ? "Danach steht der Anhänger dort" : "Danach ist der Auftrag fertig");

    /// <summary>Ob der Plan zum aktuellen Spielzustand passt.</summary>
    public bool Erkannt => Erkennung == Fahrterkennungsstand.Erkannt;

    /// <summary>Ob ein Erkennungsergebnis oder eine Nachricht anliegt.</summary>
    public bool HatErkennung => Erkennungstext.Length > 0;

    /// <summary>Ob eine Etappe aussteht.</summary>
    public bool HatEtappe => Jetzt is not null;

    /// <summary>Wie viel schon geliefert ist; leer ohne positive Tonnenangabe.</summary>
    public string Fortschrittstext => Tonnen is { } gesamt and > 0 ? $"{TonnenGefahren:N1} von {gesamt:N1} t geliefert" : "";

    /// <summary>Die Fälligkeit des Auftrags; ohne Datum der Hinweis, dass kein Termin besteht.</summary>
    public string Faelligtext => FaelligAm is { } faellig ? $"fällig bis {faellig:dd.MM.yyyy}" : "ohne Termin";

    /// <summary>Der Anzeigetext des Schildes; leer ohne Etappe.</summary>
    public string Overlaytext => Jetzt is null ? "" : "Dispo: " + Jetzt.Halt;
}
