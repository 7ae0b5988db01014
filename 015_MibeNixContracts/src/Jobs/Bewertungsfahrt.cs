/*
 * Immutable figures of one trip; Liter, Autopark and Autoload may be absent.
 */
namespace MibeNix.Contracts.Jobs
{
    public sealed record Bewertungsfahrt(float Km, int FahrSekunden, int ZuSchnellSekunden, int Vollbremsungen, float? Liter, float Ladungsschaden, int Bussgelder, int OhneLicht, bool? Autopark, bool? Autoload);
}
