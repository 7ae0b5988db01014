/*
 * Uebertragungsauswahl records a transfer selection. For each of Ets2 and Ats it holds a
 * whole-amount flag and a cent amount. It then holds id lists for branches, trucks, trailers,
 * members, roles and partnerships, month strings, and yes/no flags for further areas.
 */
namespace MibeNix.Contracts.Companies;

public sealed class Uebertragungsauswahl
{
   public bool Ets2Ganz { get; init; }
   public long Ets2Cents { get; init; }
   public bool AtsGanz { get; init; }
   public long AtsCents { get; init; }
   /// <summary>
   /// The arrays default to empty, so an unset list reads as selecting nothing.
   /// </summary>
   public int[] Niederlassungen { get; init; } = Array.Empty<int>();
   public int[] Lkw { get; init; } = Array.Empty<int>();
   public int[] Anhaenger { get; init; } = Array.Empty<int>();
   public int[] Mitglieder { get; init; } = Array.Empty<int>();
   public int[] Rollen { get; init; } = Array.Empty<int>();
   public string[] Fahrtmonate { get; init; } = Array.Empty<string>();
   public int[] Partnerschaften { get; init; } = Array.Empty<int>();
   public bool Verlauf { get; init; }
   public bool Versicherungen { get; init; }
   public bool Werbung { get; init; }
   public bool Webhooks { get; init; }
   public bool ApiZugang { get; init; }
   public bool Ziele { get; init; }
   public bool Dlcs { get; init; }
}
