using QRCoder;

namespace MibeNix.Services;

/// <summary>
/// Ein QR-Code als Raster. Die Matrix kommt von QRCoder, mit Korrekturstufe H,
/// damit ein Logo in der Mitte den Code nicht unlesbar macht.
/// </summary>
public static class Qrbild
{
    public const int Rand = 2;

    /// <summary>Breite eines Suchmusters in Modulen.</summary>
    public const int Eckengroesse = 7;

    /// <summary>Welchen Teil der Mitte das Logo deckt. Die Korrekturstufe H kann etwa 30 % wiederherstellen.</summary>
    private const double Logoanteil = 0.30;

    /// <summary>Module der Ruhezone, die QRCoder um den Code legt.</summary>
    private const int Ruhezone = 4;

    /// <summary>Der Code als Raster, ohne Ruhezone: <c>[x, y]</c>.</summary>
    public static bool[,] Raster(string inhalt)
    {
        using var werker = new QRCodeGenerator();
        // Level H is needed because the logo area covers about 30 % of the middle.
        using var matrix = werker.CreateQrCode(inhalt, QRCodeGenerator.ECCLevel.H);

        // The matrix has the quiet zone on all four sides. For example, 29 modules minus 2 × 4
        // leaves a 21 × 21 grid.
        var groesse = matrix.ModuleMatrix.Count - 2 * Ruhezone;
        var raster = new bool[groesse, groesse];
        for (var x = 0; x < groesse; x++)
            for (var y = 0; y < groesse; y++)
                raster[x, y] = matrix.ModuleMatrix[x + Ruhezone][y + Ruhezone];
        return raster;
    }

    /// <summary>Die linken oberen Punkte der drei Suchmuster.</summary>
    public static (int X, int Y)[] Ecken(int n) => [(0, 0), (n - Eckengroesse, 0), (0, n - Eckengroesse)];

    /// <summary>Ob (x, y) zu einem der Suchmuster gehört.</summary>
    public static bool InEcke(int n, int x, int y) =>
        Ecken(n).Any(ecke => x >= ecke.X && x < ecke.X + Eckengroesse && y >= ecke.Y && y < ecke.Y + Eckengroesse);

    /// <summary>
    /// Anfang und Ende des Feldes in der Mitte, das das Logo deckt.
    /// </summary>
    public static (int Von, int Bis) Logofeld(int n)
    {
        // For n = 21: 21 × 0.30 rounds to 6, which has the wrong parity, so it becomes 7. Then von
        // = 7 and bis = 14, which leaves 7 modules on each side.
        var g = (int)Math.Round(n * Logoanteil);
        if (g % 2 != n % 2) g++;              // gleiche Parität wie n — liegt zentriert
        // Because g has the same parity as n, n − g is even, and the field sits exactly in the
        // middle.
        var von = (n - g) / 2;
        return (von, von + g);
    }

    /// <summary>Ob (x, y) unter dem Logo liegt.</summary>
    public static bool ImLogo(int n, int x, int y)
    {
        var (von, bis) = Logofeld(n);
        return x >= von && x < bis && y >= von && y < bis;
    }
}
