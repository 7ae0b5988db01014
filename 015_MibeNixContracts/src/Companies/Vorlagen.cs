/*
 * Describes role template sets. Each Rollenvorlage carries a name, a colour and a rights mask, and
 * Vorlagensatz groups them under a subtitle. Vorlagenwunsch names a set to apply to a company id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>Eine Rolle aus einem Vorlagensatz.</summary>
public sealed class Rollenvorlage
{
    public string Name { get; init; } = "";
    public string Farbe { get; init; } = "";
    public long Rechte { get; init; }

    public string Rechtetext
    {
        // Counts each Recht value that Rechtekatalog.Erlaubt accepts for the mask, so the number
        // follows that check rather than the raw bits. Exactly one gives the singular.
        get { int n = Enum.GetValues<Recht>().Count(r => Rechtekatalog.Erlaubt(Rechte, r)); return n == 1 ? "1 Recht" : $"{n} Rechte"; }
    }
}

/// <summary>Ein Satz Rollen zum Anwenden.</summary>
public sealed class Vorlagensatz
{
    public string Name { get; init; } = "";
    public string Erklaerung { get; init; } = "";
    public IReadOnlyList<Rollenvorlage> Rollen { get; init; } = Array.Empty<Rollenvorlage>();
    /// <summary>
    /// Only exactly one role is singular, so an empty set reads "0 Rollen".
    /// </summary>
    public string Untertitel => Rollen.Count == 1 ? $"1 Rolle · {Erklaerung}" : $"{Rollen.Count} Rollen · {Erklaerung}";
}

/// <summary>Einen Satz in eine Spedition legen.</summary>
public sealed record Vorlagenwunsch(int CompanyId, string Satz);
