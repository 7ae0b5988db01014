namespace MibeNix.Contracts.Companies;

/// <summary>
/// Logostand
///
/// Das aktuelle Logo der Firma (LogoUrl) und ein noch wartendes neues Logo (Wartend).
/// </summary>
public sealed record Logostand(string? LogoUrl, string? Wartend);

/// <summary>
/// Pruefregeln fuer hochgeladene Logos.
/// </summary>
public static class Logoregeln
{
    public const string Pfad = "api/logo/";

    /// <summary>
    /// 1 MiB reichen für jedes vernünftige Logo mit Luft.
    /// </summary>
    public const int HoechstensBytes = 1024 * 1024;

    /// <summary>
    /// Hoechste Breite und Hoehe in Pixeln.
    /// </summary>
    public const int HoechstensPixel = 4096;

    public const string Dateifilter = "Bilder|*.png;*.jpg;*.jpeg";

    /// <summary>
    /// The full 8-byte PNG file signature is compared, not just the "PNG" letters.
    /// </summary>
    private static ReadOnlySpan<byte> PngKopf => [ 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 ];

    /// <summary>
    /// Erkennt PNG (mit tauglichen Massen) oder JPEG am Dateikopf; sonst null.
    /// </summary>
    public static string? Endung(ReadOnlySpan<byte> inhalt)
    {
        // At least 24 bytes are needed so that the width and height fields in the header can be
        // read.
        if (inhalt.Length >= 24 && inhalt[..8].SequenceEqual(PngKopf))
        {
            // A PNG with a valid signature but unusable dimensions is rejected, not treated as
            // some other type.
            return PngMasseTaugen(inhalt) ? ".png" : null;
        }

        // A JPEG is recognised only by its first three bytes, and its dimensions are not checked.
        if (inhalt.Length >= 3 && inhalt[0] == 0xFF && inhalt[1] == 0xD8 && inhalt[2] == 0xFF)
        {
            return ".jpg";
        }

        return null;
    }

    /// <summary>
    /// Breite und Hoehe stehen im Kopf an Byte 16 bis 24.
    /// </summary>
    private static bool PngMasseTaugen(ReadOnlySpan<byte> inhalt)
    {
        // PNG stores the dimensions as big-endian values. Reading them as signed integers makes
        // values with the high bit set negative, so the greater-than-zero check rejects them.
        var breite = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(inhalt[16..20]);
        var hoehe = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(inhalt[20..24]);
        return breite > 0 && breite <= HoechstensPixel
            && hoehe > 0 && hoehe <= HoechstensPixel;
    }

    /// <summary>
    /// 32 Hexzeichen, dann .png oder .jpg.
    /// </summary>
    public static bool NameTaugt(string? name) =>
        name is { Length: 36 }
        && name[..32].All(zeichen => char.IsAsciiDigit(zeichen) || zeichen is >= 'a' and <= 'f')
        && (name.EndsWith(".png", StringComparison.Ordinal) || name.EndsWith(".jpg", StringComparison.Ordinal));

    /// <summary>
    /// Macht aus dem Dateinamen die Adresse und umgekehrt.
    /// </summary>
    public static string Adresse(string datei) => Pfad + datei;

    /// <summary>
    /// Only addresses that start exactly with Pfad give a file name; for example "api/logo/x.png"
    /// yields "x.png", and any other address yields null.
    /// </summary>
    public static string? Datei(string? logoUrl) =>
        logoUrl is { Length: > 0 } adresse && adresse.StartsWith(Pfad, StringComparison.Ordinal)
            ? adresse[Pfad.Length..]
            : null;

    /// <summary>
    /// Macht aus der relativen Logo-Adresse eine absolute.
    /// </summary>
    public static string? Absolut(string basis, string? logoUrl) =>
        string.IsNullOrWhiteSpace(logoUrl)
            ? null
            : basis.TrimEnd('/') + "/" + logoUrl.TrimStart('/');
}

/// <summary>
/// Speditionsmitteilung
/// </summary>
/// <remarks>Eine Mitteilung am Schwarzen Brett der Firma.</remarks>
public sealed record Speditionsmitteilung(string Titel, string Text);
