/*
 * Immutable record that groups entries at one X/Z point and flags groups in which none are Eigene.
 */
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public sealed record Kartenhaus(float X, float Z, IReadOnlyList<Hauseintrag> Eintraege)
{
    /// <summary>
    /// Also true when Eintraege is empty, because All holds for an empty list.
    /// </summary>
    public bool NurPartner => Eintraege.All(e => !e.Eigene);
}
