using MibeNix.Contracts.Jobs;

namespace MibeNix.Auftragswache;

/// <summary>Die Absage eines Auftragsstarts, etwa wenn ein nicht erlaubter Geld-Mod aktiv ist.</summary>
/// <param name="nachtragbar">Lässt sich der Auftrag nachtragen.</param>
public sealed class AuftragsstartGesperrtException(string message, bool nachtragbar = false) : Exception(message)
{
    /// <summary>
    /// Set only from the constructor; defaults to false.
    /// </summary>
    public bool Nachtragbar { get; } = nachtragbar;
}

/// <summary>
/// Führt die Aufträge: Start, Masse, Pause, Schaden, Ende und Abbruch.
/// </summary>
public interface IAuftragsbuch
{
    Task<LaufenderAuftrag?> LaufenderAsync(CancellationToken ct = default);

    /// <summary>Meldet den Start eines Auftrags.</summary>
    /// <exception cref="AuftragsstartGesperrtException">Der Start ist gesperrt.</exception>
    Task<LaufenderAuftrag> StarteAsync(Auftragsstart start, CancellationToken ct = default);

    Task MasseAsync(int id, float frachtKg, CancellationToken ct = default);

    Task PauseAsync(int id, bool pausiert, CancellationToken ct = default);

    Task<Auftragsergebnis?> BeendeAsync(int id, Auftragsende ende, CancellationToken ct = default);

    Task BrichAbAsync(int id, CancellationToken ct = default);

    // Der Frachtschaden in Prozent; ohne eigene Umsetzung geschieht nichts.
    Task SchadenAsync(int id, float frachtSchadenProzent, CancellationToken ct = default) => Task.CompletedTask;
}
