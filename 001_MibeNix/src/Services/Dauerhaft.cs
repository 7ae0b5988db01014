using Microsoft.AspNetCore.SignalR.Client;

namespace MibeNix.Services;

/// <summary>
/// Wiederverbindungsfolge, die nie aufgibt: die Wartezeit steigt schnell an und bleibt dann bei einer
/// festen Frist, jeweils mit zufaelligem Zusatz, damit nach einer Netzstoerung nicht alle Rechner zur
/// gleichen Sekunde zurueckkehren.
/// </summary>
public sealed class Dauerhaft : IRetryPolicy
{
    /// <summary>hoechster Zufallszusatz auf jede Wartezeit, damit die Rechner nicht im Gleichschritt kommen</summary>
    public static readonly TimeSpan HoechsterZusatz = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Delays for the first five retries; retry count 0 reconnects at once apart from the random
    /// addition.
    /// </summary>
    private static readonly TimeSpan[] Anfang =
        [TimeSpan.Zero, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(20)];

    /// <summary>
    /// From the sixth retry on, every wait is 30 seconds plus the addition, so this policy never
    /// returns null and never gives up.
    /// </summary>
    private static readonly TimeSpan Danach = TimeSpan.FromSeconds(30);
    private readonly Func<double> _zufall;

    /// <summary>
    /// The random source can be injected for repeatable tests and should return values from 0 to
    /// below 1.
    /// </summary>
    public Dauerhaft(Func<double>? zufall = null) => _zufall = zufall ?? Random.Shared.NextDouble;

    public TimeSpan? NextRetryDelay(RetryContext lage) =>
        (lage.PreviousRetryCount < Anfang.Length ? Anfang[(int)lage.PreviousRetryCount] : Danach) + Zusatz();

    /// <summary>der zufaellige Anteil einer Wartezeit</summary>
    public TimeSpan Zusatz() => HoechsterZusatz * _zufall();
}
