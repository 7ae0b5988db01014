/*
 * Builds short signal tones in memory as 16-bit mono PCM WAV data and plays them through
 * SoundPlayer. Each player is built on first use and cached in a static field. One shared lock
 * guards both building and starting, so concurrent callers never build a player twice. The
 * notification tone is the exception: its WAV bytes come from Benachrichtigungston.Wav.
 */
using System.IO;
using System.Media;
using System.Text;

namespace MibeNix.Services;

/// <summary>
/// Kleine, lokal erzeugte Signaltöne: zwei Umschalttöne, ein Dreiklang für Ticketmeldungen und
/// der Benachrichtigungston. Fehlt die Tonausgabe, wird einfach nichts abgespielt.
/// </summary>
public static class Signalton
{
    const int Abtastrate = 44100;
    const double Laenge = 0.11;
    /// <summary>
    /// Applied to every sample before clamping, so even three overlapping chord voices (each at
    /// most about 0.73) stay well below clipping.
    /// </summary>
    const double Lautstaerke = 0.12;
    const double HoheStufe = 880;
    const double TiefeStufe = 520;

    static readonly Lock _schloss = new();
    static SoundPlayer? _an, _aus, _meldung;

    const double TicketTonlaenge = 0.20;
    /// <summary>
    /// Each chord note starts 0.20 − 0.09 = 0.11 s after the previous one, so neighbouring notes
    /// overlap for 0.09 s.
    /// </summary>
    const double TicketUeberlappung = 0.09;
    static readonly double[] Dreiklang = { 523.25, 659.25, 783.99 };

    static SoundPlayer? _ticket;

    /// <summary>
    /// Dreiklang für eine Ticketmeldung – lokal erzeugt wie die Umschalttöne, nicht als Datei.
    /// </summary>
    public static void Ticketmeldung()
    {
        try
        {
            using (_schloss.EnterScope())
            {
                // If building throws, _ticket stays null and the next call tries again.
                _ticket ??= BaueDreiklang();
                _ticket.Play();
            }
        }
        catch (Exception ausnahme) when (ausnahme is IOException or InvalidOperationException) { }
    }

    static SoundPlayer BaueDreiklang()
    {
        var vorlauf = (int)(Abtastrate * TicketTonlaenge);
        var schritt = (int)(Abtastrate * (TicketTonlaenge - TicketUeberlappung));
        // With 8820 samples per note and a step of 4851, the last note starts at 9702 and ends at
        // 18522, so the buffer holds all three notes (about 0.42 s).
        var werte = new double[schritt * (Dreiklang.Length - 1) + vorlauf];
        for (var ton = 0; ton < Dreiklang.Length; ton++)
            Lege(werte, Dreiklang[ton], schritt * ton, vorlauf);
        return Baue(werte);
    }

    /// <summary>Eine Glockenstufe zum Ton addieren.</summary>
    static void Lege(double[] werte, double frequenz, int ab, int laenge)
    {
        for (var i = 0; i < laenge; i++)
        {
            var position = ab + i;
            // Stops at the buffer end instead of writing past it.
            if (position >= werte.Length)
                return;
            // pos runs from 0 to 1 over the note. The envelope rises linearly over the first 6%
            // (529 of 8820 samples), then falls as (1 − t)^2.2, e.g. 0.5^2.2 ≈ 0.22 at pos 0.53.
            var pos = (double)i / laenge;
            // Schlägt einmal kurz an, klingt dann lange aus.
            var huellkurve = pos < 0.06 ? pos / 0.06 : Math.Pow(1 - (pos - 0.06) / 0.94, 2.2);
            var grundton = Math.Sin(2 * Math.PI * frequenz * i / Abtastrate);
            var oberton = Math.Sin(4 * Math.PI * frequenz * i / Abtastrate) * 0.18;
            // The sum adds because overlapping notes share samples.
            werte[position] += (grundton + oberton) * huellkurve * 0.62;
        }
    }

    /// <summary>
    /// Zwei Töne: hoch beim Einschalten, tief beim Ausschalten.
    /// </summary>
    public static void Schalte(bool an)
    {
        try
        {
            using (_schloss.EnterScope())
            {
                _an ??= Baue(HoheStufe);
                _aus ??= Baue(TiefeStufe);
                (an ? _an : _aus).Play();
            }
        }
        catch (Exception ausnahme) when (ausnahme is IOException or InvalidOperationException)
        {
            // Eine fehlende Tonausgabe bleibt still, statt selbst zur Störung zu werden.
        }
    }

    static SoundPlayer Baue(double frequenz)
    {
        // 0.11 s at 44100 Hz gives 4851 samples. The half-sine envelope is zero at both ends,
        // which avoids clicks.
        var frames = (int)(Abtastrate * Laenge);
        var werte = new double[frames];
        for (var i = 0; i < frames; i++)
        {
            var huellkurve =
                Math.Sin(Math.PI * i / frames);
            werte[i] = Math.Sin(2 * Math.PI * frequenz * i / Abtastrate) * huellkurve;
        }
        return Baue(werte);
    }

    static SoundPlayer Baue(double[] werte)
    {
        var daten = new byte[werte.Length * 2];
        for (var i = 0; i < werte.Length; i++)
        {
            // Clamping before the cast makes overloud samples saturate instead of wrapping. Bytes
            // are written little-endian, as WAV requires.
            var probe = (short)(Math.Clamp(werte[i] * Lautstaerke, -1, 1) * short.MaxValue);
            daten[i * 2] = (byte)(probe & 0xff);
            daten[i * 2 + 1] = (byte)((probe >> 8) & 0xff);
        }
        // Der kleinste gültige WAV-Kopf (RIFF/'fmt '/'data').
        var strom = new MemoryStream();
        using (var writer = new BinaryWriter(strom, Encoding.UTF8, leaveOpen: true))
        {
            writer.Write("RIFF"u8.ToArray());
            // This size covers everything after the field: 4 bytes for "WAVE", 24 for the fmt
            // chunk and 8 for the data header (36 in total), plus the sample bytes.
            writer.Write(36 + daten.Length);
            writer.Write("WAVE"u8.ToArray());
            writer.Write("fmt "u8.ToArray());
            writer.Write(16);
            writer.Write((short)1);  // PCM
            writer.Write((short)1);  // Mono
            writer.Write(Abtastrate);
            writer.Write(Abtastrate * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data"u8.ToArray());
            writer.Write(daten.Length);
            writer.Write(daten);
        }
        strom.Position = 0;
        var player = new SoundPlayer(strom);
        player.Load();
        return player;
    }

    /// <summary>Spielt den Benachrichtigungston.</summary>
    public static void Meldung()
    {
        try
        {
            using (_schloss.EnterScope())
            {
                _meldung ??= new SoundPlayer(new MemoryStream(Benachrichtigungston.Wav()));
                _meldung.Play();
            }
        }
        catch (Exception ausnahme) when (ausnahme is IOException or InvalidOperationException) { }
    }
}

/// <summary>Der Tonapparat hinter <see cref="ISignalton"/>, der an <see cref="Signalton"/> weiterreicht.</summary>
public sealed class Signaltongeber : ISignalton
{
    /// <summary>
    /// Forwards to the static Signalton, so every instance shares the same cached players and lock.
    /// </summary>
    public void Meldung() => Signalton.Meldung();
    public void Ticketmeldung() => Signalton.Ticketmeldung();
}
