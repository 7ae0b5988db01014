/*
 * Declares the asynchronous data the dashboard reads and the private-truck actions it can trigger.
 * Reads return a nullable state. Actions return a tuple of the updated state and an error text.
 * Every asynchronous member takes an optional cancellation token.
 */
using System.Threading.Tasks;
using System.Threading;
using MibeNix.Contracts.Statistik;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Fahrt;

/// <summary>
/// Quelle der Dashboard-Daten: Blatt, Gehalt, Führerschein, Privat-Lkw.
/// </summary>
public interface IDashboardquelle
{
    Task<Spielerblatt?> EigenesBlattAsync(CancellationToken ct = default);
    Task<Gehaltstand?> GehaltAsync(CancellationToken ct = default);
    Task<Fahrzeuggeldstand?> FahrzeuggeldAsync(CancellationToken ct = default);
    bool InBeidenFirmen { get; }
    Firmenart AktiveFirma { get; }
    int? SpeditionId { get; }
    int? BusunternehmenId { get; }
    /// <summary>
    /// Overload of GehaltAsync that takes the company type as an explicit argument.
    /// </summary>
    Task<Gehaltstand?> GehaltAsync(Firmenart firma, CancellationToken ct = default);
    Task<Lebenskostenstand?> LebenskostenAsync(CancellationToken ct = default);
    Task<Fuehrerscheinstand?> FuehrerscheinAsync(CancellationToken ct = default);
    Task<(Fuehrerscheinstand? Schein, string? Fehler)> FuehrerscheinVerlaengernAsync(string spiel, CancellationToken ct = default);

    /// <summary>
    /// Der Stand des Privat-Lkw.
    /// </summary>
    Task<Privatlkwstand?> PrivatlkwAsync(CancellationToken ct = default);
    /// <summary>
    /// mitDarlehen comes after the cancellation token, so a caller that wants a loan must pass a
    /// token first or name the argument.
    /// </summary>
    Task<(Privatlkwstand? Stand, string? Fehler)> KaufeLkwAsync(int definitionId, CancellationToken ct = default, bool mitDarlehen = false);
    Task<(Privatlkwstand? Stand, string? Fehler)> SchalteLkwAsync(int id, bool aktiv, CancellationToken ct = default);
    Task<(Privatlkwstand? Stand, string? Fehler)> VersichereLkwAsync(int id, CancellationToken ct = default);
    Task<(Privatlkwstand? Stand, string? Fehler)> VerkaufeLkwAsync(int id, CancellationToken ct = default);
    Task<(Privatlkwstand? Stand, string? Fehler)> RepariereLkwAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Same tuple contract as RepariereLkwAsync, with an extra branch id argument.
    /// </summary>
    Task<(Privatlkwstand? Stand, string? Fehler)> RepariereLkwInAsync(int id, int niederlassungId, CancellationToken ct = default);
}
