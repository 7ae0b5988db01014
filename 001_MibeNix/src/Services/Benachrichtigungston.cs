using System.Linq;

namespace MibeNix.Services;

/// <summary>
/// Der Ton, der erklingt, wenn eine Mitteilung eintrifft. Aus zwei weichen Tönen
/// erzeugt, ohne Schlaglaut zum Anhören und ohne Datei dabei, denn derselbe Bau
/// muss im Mixer Musiksender erscheinen wie in der HTML-Ansicht.
/// </summary>
public static class Benachrichtigungston
{
    /// <summary>
    /// Samples per second. Every time value below is in seconds and is multiplied by this rate.
    /// </summary>
    public const int Abtastrate = 44_100;

    private const double Spitze = 0.35;
    private const double Versatz = 0.13;

    /// <summary>Die Töne, kurz wie ein Glockenschlag mit winzigem Oberton.</summary>
    private static readonly (double Grundton, double Länge, double Abklingen)[] Toene =
    [
        (880.0, 0.50, 9.0),
        (1174.7, 0.80, 7.0),
    ];

    private static byte[]? _wav;

    /// <summary>
    /// Built on the first call, then the same array is returned on every later call.
    /// </summary>
    public static byte[] Wav() => _wav ??= Baue();

    /// <summary>Die Proben der Wellenform, ungepuffert, wie der HTML-Ton sie braucht.</summary>
    public static double[] Proben()
    {
        // The buffer must hold the latest ending tone. Tone i starts at 0.13·i s, so 44100·0.5 =
        // 22050 and 44100·(0.13+0.8) = 41013 give 41013 samples.
        var länge = Toene.Select((ton, i) => (int)(Abtastrate * (Versatz * i + ton.Länge))).Max();
        var puffer = new double[länge];
        for (var i = 0; i < Toene.Length; i++)
        {
            var (grund, dauer, abklingen) = Toene[i];
            var beginn = (int)(Abtastrate * Versatz * i);
            var probenzahl = (int)(Abtastrate * dauer);
            for (var n = 0; n < probenzahl; n++)
            {
                var zeit = n / (double)Abtastrate;
                // Rises linearly over the first 4 ms (about 176 samples) so the onset does not
                // click, then decays exponentially.
                var huell = Math.Min(1, zeit / 0.004) * Math.Exp(-zeit * abklingen);
                // Grundton plus ein zarter Oberton macht ihn metallisch statt bloß piepsig.
                var ton = Math.Sin(2 * Math.PI * grund * zeit)
                          + 0.08 * Math.Sin(2 * Math.PI * grund * 2 * zeit) * Math.Exp(-zeit * abklingen * 0.6);
                // The tones overlap from the second onward, so samples are added rather than
                // assigned.
                puffer[beginn + n] += huell * ton;
            }
        }
        // Scales the loudest sample to 0.35. An all-zero buffer is left as is, which avoids
        // dividing by zero.
        var höchste = puffer.Max(Math.Abs);
        if (höchste > 0)
        {
            for (var i = 0; i < puffer.Length; i++) puffer[i] = puffer[i] / höchste * Spitze;
        }
        return puffer;
    }

    private static byte[] Baue()
    {
        var proben = Proben();
        var pcm = new byte[proben.Length * 2];
        for (var i = 0; i < proben.Length; i++)
        {
            // The clamp keeps the short conversion in range. After scaling, values already lie
            // within ±0.35.
            var wert = (short)(Math.Clamp(proben[i], -1, 1) * short.MaxValue);
            // 16-bit little-endian, as PCM WAV expects.
            pcm[i * 2] = (byte)(wert & 0xFF);
            pcm[i * 2 + 1] = (byte)((wert >> 8) & 0xFF);
        }
        using var speicher = new MemoryStream();
        // leaveOpen keeps the stream readable after the writer is disposed and flushed.
        using (var w = new BinaryWriter(speicher, System.Text.Encoding.UTF8, leaveOpen: true))
        {
            w.Write("RIFF"u8.ToArray());
            // The RIFF size counts everything after this field: 36 header bytes plus the sample
            // data.
            w.Write(36 + pcm.Length);
            w.Write("WAVE"u8.ToArray());
            w.Write("fmt "u8.ToArray());
            w.Write(16);
            // Format 1 is PCM with one channel. For 16-bit mono the byte rate is rate·2 and the
            // block align is 2.
            w.Write((short)1);
            w.Write((short)1);
            w.Write(Abtastrate);
            w.Write(Abtastrate * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write("data"u8.ToArray());
            w.Write(pcm.Length);
            w.Write(pcm);
        }
        return speicher.ToArray();
    }
}
