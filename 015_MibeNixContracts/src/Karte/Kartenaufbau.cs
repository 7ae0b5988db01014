using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Karte;

/// <summary>Der Aufbau einer Karte aus Erweiterungen und Ebenen; entscheidet, welche Ebenen bei abgeschalteten Erweiterungen sichtbar sind und ob ein Punkt noch gezeigt wird.</summary>
public sealed class Kartenaufbau
{
    /// <summary>Seitenlänge einer Zelle.</summary>
    public const float Zellgroesse = 2000f;

    /// <summary>Der Ordner der Grundkarte, wenn keiner angegeben ist.</summary>
    public const string Grundordner = "Tiles";

    public Kartenaufbau(IReadOnlyList<Kartenerweiterung> erweiterungen, IReadOnlyList<Kartenebene> ebenen, string? voll = null)
    {
        Voll = string.IsNullOrWhiteSpace(voll) ? Grundordner : voll;
        Erweiterungen = erweiterungen;
        Ebenen = ebenen;
        // Cells without exactly two coordinates are dropped. The list index matches the index in
        // Ebenen.
        _zellen = ebenen.Select(ebene => ebene.Zellen.Where(zelle => zelle.Length == 2)
            .Select(zelle => Schluessel(zelle[0], zelle[1])).ToHashSet()).ToList();
    }

    /// <summary>Der Ordner der vollständigen Karte; ohne Angabe der Grundordner.</summary>
    public string Voll { get; }
    public IReadOnlyList<Kartenerweiterung> Erweiterungen { get; }
    public IReadOnlyList<Kartenebene> Ebenen { get; }

    /// <summary>Ob keine Erweiterung abgeschaltet ist.</summary>
    public bool AllesAn(IReadOnlySet<string> aus) =>
        !Erweiterungen.Any(erweiterung => aus.Contains(erweiterung.Schluessel));

    /// <summary>Die Ebenen, die bei den abgeschalteten Erweiterungen 'aus' sichtbar sind, in ihrer Reihenfolge.</summary>
    public IReadOnlyList<Kartenebene> Sichtbare(IReadOnlySet<string> aus)
    {
        List<Kartenebene> sichtbar = new();
        sichtbar.AddRange(Ebenen.Where(ebene => !ebene.Braucht.Any(aus.Contains)));
        return sichtbar.AsReadOnly();
    }

    /// <summary>Ob ein Punkt bei den abgeschalteten Erweiterungen 'aus' gezeigt wird: liegen in seiner Zelle (sonst in den Nachbarzellen) Ebenen, wird er nur gezeigt, wenn eine davon sichtbar ist.</summary>
    public bool Zeigt(float x, float z, IReadOnlySet<string> aus)
    {
        // With nothing switched off, every point is shown without a cell lookup.
        if (AllesAn(aus))
            return true;
        int zx = Zelle(x), zz = Zelle(z);
        // Pass 0 checks only the point's own cell. Pass 1 checks the 3×3 block around it, and only
        // if no layer covers the own cell.
        for (int weite = 0; weite <= 1; weite++)
        {
            bool unter = false;
            for (int i = 0; i < Ebenen.Count; i++)
            {
                if (!Trifft(_zellen[i], zx, zz, weite))
                    continue;
                // One visible covering layer is enough to show the point.
                if (!Ebenen[i].Braucht.Any(aus.Contains))
                    return true;
                unter = true;
            }
            // Covering layers exist but are all hidden, so the point is hidden. A point with no
            // layer in either pass is shown.
            if (unter)
                return false;
        }
        return true;
    }

    /// <summary>Zellindex eines Werts auf einer Achse.</summary>
    public static int Zelle(float wert) => (int)MathF.Floor(wert / Zellgroesse);

    /// <summary>
    /// x goes in the upper 32 bits. The cast to uint stops a negative z from sign-extending over x:
    /// for (1, -1) the key is 0x1_FFFFFFFF.
    /// </summary>
    private static long Schluessel(int x, int z) => ((long)x << 32) | (uint)z;

    private static bool Trifft(HashSet<long> zellen, int zx, int zz, int weite)
    {
        for (int x = zx - weite; x <= zx + weite; x++)
            for (int z = zz - weite; z <= zz + weite; z++)
                if (zellen.Contains(Schluessel(x, z)))
                    return true;
        return false;
    }

    private readonly List<HashSet<long>> _zellen;
}
