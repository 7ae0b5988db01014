namespace MibeNix.Contracts.Companies;

/// <summary>Eine auffällige Fahrt, wie sie unter Auffälliges erscheint. Art und Beschriftung werden aus den Regeln abgeleitet.</summary>
public sealed class Auffaellig
{
    public int Id { get; init; }
    public int UserId { get; init; }
    public string Fahrer { get; init; } = "";
    /// <summary>Die Spedition des Fahrers, leer oder fehlend ohne Spedition.</summary>
    public string? Spedition { get; init; }
    public float StreckeKm { get; init; }
    public int Tempo { get; init; }
    public int Minuten { get; init; }
    public float GeplantKm { get; init; }
    public DateTime Gestartet { get; init; }
    /// <summary>
    /// Der Erlös in der Einheit des Spiels ($ oder €).
    /// </summary>
    public decimal Erloes { get; init; }

    /// <summary>Das Spiel: 1 rechnet in $, alle anderen in €.</summary>
    public int Spiel { get; init; }

    public float DieselLiter { get; init; }
    public string Von { get; init; } = "";
    public string Nach { get; init; } = "";
    /// <summary>
    /// The bot badge only wins when the rule checks find nothing; a trip with any rule reason keeps
    /// that badge even with bot reasons.
    /// </summary>
    public bool NurBot => BotGruende.Count > 0 && Auffaelligkeitsregeln.Grund(StreckeKm, GeplantKm, Minuten, Tempo).Length == 0;
    public string Schildart => NurBot ? Auffaelligkeitsregeln.BotArt : Auffaelligkeitsregeln.Art(StreckeKm, Minuten, Tempo);
    /// <summary>
    /// This must use the same NurBot test as Schildart, so badge and text always agree.
    /// </summary>
    public string Grundtext => NurBot ? $"{Auffaelligkeitsregeln.BotTitel}: {string.Join(", ", BotGruende)}" : Auffaelligkeitsregeln.Grund(StreckeKm, GeplantKm, Minuten, Tempo);
    /// <summary>
    /// Any art not listed, including "weit", falls back to "Zu weit".
    /// </summary>
    public string Schildtext => Schildart switch
    {
        "minute" => "Unter 1 Minute",
        "tempo" => "Zu schnell",
        "bot" => Auffaelligkeitsregeln.BotTitel,
        _ => "Zu weit",
    };
    public string Erloestext => $"{Erloes:N0} {(Spiel == 1 ? "$" : "€")}";
    /// <summary>
    /// An empty or null Spedition both show as "ohne Spedition".
    /// </summary>
    public string Zeile => $"{Fahrer} · {(Spedition is { Length: > 0 } ? Spedition : "ohne Spedition")} · {StreckeKm:N0} von {GeplantKm:N0} km · {Auffaelligkeitsregeln.Dauer(Minuten)} · {Tempo} km/h Spitze · {GestartetOrt:dd.MM.yyyy HH:mm}";
    /// <summary>Der Zeitpunkt in Ortszeit, wie in der ganzen Verwaltung.</summary>
    public DateTime GestartetOrt => DateTime.SpecifyKind(Gestartet, DateTimeKind.Utc).ToLocalTime();

    /// <summary>Der Schnitt über die ganze Fahrt.</summary>
    public int SchnittKmh => Minuten > 0 ? (int)Math.Round(StreckeKm / (Minuten / 60f)) : 0;

    public string Untertitel => $"{Fahrer} · {StreckeKm:N0} von {GeplantKm:N0} km · {Tempo} km/h Spitze · {SchnittKmh} km/h im Schnitt · {Auffaelligkeitsregeln.Dauer(Minuten)} · Nummer {Id}";

    public Auffaelligstand Stand { get; init; }
    public int NormalTempo { get; init; }
    public decimal NormalErloesJeKm { get; init; }
    public int Fahrten30 { get; init; }

    /// <summary>Eine Warnung bei dem Fahrer liegt noch offen.</summary>
    public bool Verwarnt { get; init; }

    /// <summary>Das Konto ist gesperrt.</summary>
    public bool Gesperrt { get; init; }
    /// <summary>Die Gründe für den Bot-Verdacht; ohne sie kein Bot-Schild.</summary>
    public IReadOnlyList<string> BotGruende { get; init; } = [];
    /// <summary>Der Punktestand des Bot-Verdachts.</summary>
    public int BotPunkte { get; init; }

    /// <summary>Die Akte der Fahrt.</summary>
    public IReadOnlyList<string> Verlauf { get; init; } = [];

    /// <summary>Frühere Fahrten des Fahrers.</summary>
    public IReadOnlyList<string> Frueher { get; init; } = [];
    public string Grund { get; init; } = "";
    public string Notiz { get; init; } = "";
    public string Bearbeiter { get; init; } = "";
    public int BearbeiterId { get; init; }
}
