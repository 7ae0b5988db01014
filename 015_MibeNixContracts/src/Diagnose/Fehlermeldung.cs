namespace MibeNix.Contracts.Diagnose;

/// <summary>
/// Eine Fehlermeldung aus der Spielsoftware, mit Fassung der Software und dem Kontext des Auftrags.
/// Die Kontextfelder haben Vorgabewerte, damit sie nicht gesetzt werden müssen.
/// </summary>
public sealed record Fehlermeldung(
    string Bereich,
    string Aktion,
    string Meldung)
{
    /// <summary>Fassung der Spielsoftware (Assembly-Version), für die Zuordnung beim Auswerten.</summary>
    public string Fassung { get; init; } = "";
    /// <summary>Die Art der Meldung, etwa <c>"Sperre"</c> oder <c>"Abbruch"</c>.</summary>
    public string Art { get; init; } = "";
    /// <summary>
    /// Null when the report belongs to no job.
    /// </summary>
    public int? AuftragId { get; init; }
    public string Spiel { get; init; } = "";
    public string Fracht { get; init; } = "";
    public string VonStadt { get; init; } = "";
    public string NachStadt { get; init; } = "";
    public float GeplantKm { get; init; }
    public float RestKm { get; init; }
    public float FrachtKg { get; init; }
    public bool AnhaengerDran { get; init; }
    public bool FrachtGeladen { get; init; }
    /// <summary>Ob der Anhänger dem Fahrzeug gehört, für das die Meldung kommt.</summary>
    public bool EigenerAnhaenger { get; init; }

    /// <summary>
    /// Abdruck aus Bereich, Aktion, Art, Meldung, Fracht und Zielstadt, an dem sich dieselbe Meldung
    /// wiedererkennen lässt.
    /// </summary>
    public string Abdruck => $"{Bereich}|{Aktion}|{Art}|{Meldung}|{Fracht}|{NachStadt}";
}

/// <summary>
/// Hält dieselbe Meldung zurück, solange seit ihrem letzten Durchlass weniger als die Ruhezeit
/// vergangen ist, und lässt insgesamt höchstens eine feste Zahl von Meldungen durch.
/// </summary>
public sealed class Meldebremse
{
    /// <summary>
    /// The rest period and the cap are fixed for the life of the instance.
    /// </summary>
    private System.TimeSpan _ruhe;
    private int _hoechstens;
    /// <summary>
    /// Holds the time each fingerprint was last let through; entries are never removed, so it grows
    /// with each distinct fingerprint.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, System.DateTime> _gesehen = new();
    private int _durchgelassen;

    public Meldebremse(System.TimeSpan ruhe, int hoechstens)
    {
        _ruhe = ruhe;
        _hoechstens = hoechstens;
    }

    /// <summary>Wie viele Meldungen die Bremse bis hierher durchgelassen hat.</summary>
    public int Durchgelassen => _durchgelassen;

    /// <summary>Lässt die Bremse den Abdruck jetzt durch, oder hält sie ihn zurück?</summary>
    public bool Darf(string abdruck, System.DateTime jetzt)
    {
        // Once the cap is reached, every later report is held back, new or not, for the life of
        // the instance.
        if (_durchgelassen >= _hoechstens) return false;
        // A fingerprint seen before passes again only once a full rest period has elapsed since
        // its last pass; a time earlier than the stored one also counts as too soon.
        if (_gesehen.TryGetValue(abdruck, out var frueher) && jetzt - frueher < _ruhe) return false;
        // Only a report that passes restarts its rest period, so held-back repeats do not extend
        // it.
        _gesehen[abdruck] = jetzt;
        _durchgelassen++;
        return true;
    }
}
