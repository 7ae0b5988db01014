using System.IO.MemoryMappedFiles;

namespace MibeNix.Services;

/// <summary>Ein Abbild des gemeinsamen Speichers: einmal eingelesen, dann an festen
/// Stellen ausgewertet. Liegt eine Stelle außerhalb des Abbilds, liefert jeder
/// Leser einen Standardwert statt einer Ausnahme.</summary>
public sealed class Rohbild
{
    /// <summary>
    /// The view is always read in this fixed size. Positions past 32,768 bytes give default values.
    /// </summary>
    private readonly byte[] _bild = new byte[MibeNix.Contracts.Telemetrie.SdkFeld.SpeicherGroesse];
    private readonly Dictionary<int, Texteintrag> _texte = [];

    public byte[] Bytes => _bild;

    public void Fuelle(MemoryMappedViewAccessor sicht) =>
        sicht.ReadArray(0, _bild, 0, _bild.Length);

    /// <summary>Ob <paramref name="laenge"/> Bytes ab <paramref name="platz"/> im Abbild liegen.</summary>
    private bool Passt(int platz, int laenge) =>
        platz >= 0 && platz + laenge <= _bild.Length;

    /// <summary>Ein Byte als Wahrheitswert.</summary>
    public bool Ja(int platz)
        => Passt(platz, 1) && _bild[platz] != 0;

    /// <summary>Ein einzelnes Byte.</summary>
    public byte Klein(int platz)
        => Passt(platz, 1) ? _bild[platz] : (byte)0;

    /// <summary>Ganzzahl, 32 Bit.</summary>
    public int Ganz(int platz)
        => Passt(platz, 4) ? BitConverter.ToInt32(_bild, platz) : 0;

    /// <summary>Ganzzahl ohne Vorzeichen, 32 Bit.</summary>
    public uint Ohne(int platz)
        => Passt(platz, 4) ? BitConverter.ToUInt32(_bild, platz) : 0;

    /// <summary>Ganzzahl ohne Vorzeichen, 64 Bit.</summary>
    public ulong Lang(int platz)
        => Passt(platz, 8) ? BitConverter.ToUInt64(_bild, platz) : 0;

    /// <summary>Gleitkommazahl, 32 Bit.</summary>
    public float Komma(int platz)
        => Passt(platz, 4) ? BitConverter.ToSingle(_bild, platz) : 0;

    /// <summary>Gleitkommazahl, 64 Bit.</summary>
    public double Doppelt(int platz)
        => Passt(platz, 8) ? BitConverter.ToDouble(_bild, platz) : 0;

    public string Text(int platz) => Text(platz, 64);

    /// <summary>Ein UTF-8-Text bis zum ersten Nullbyte, höchstens <paramref name="hoechstens"/> Bytes.
    /// Je Stelle wird der letzte Text gemerkt, damit gleiche Bytes keinen neuen String erzeugen.</summary>
    public string Text(int platz, int hoechstens)
    {
        // The whole range of hoechstens bytes must fit, even if the text ends earlier. Otherwise
        // the result is empty.
        if (!Passt(platz, hoechstens)) return "";

        // Bis zum ersten Nullbyte
        var ende = Array.IndexOf(_bild, (byte)0, platz, hoechstens);
        var laenge = ende < 0 ? hoechstens : ende - platz;
        // A null byte right at the position means an empty text.
        if (laenge <= 0) return "";

        var roh = _bild.AsSpan(platz, laenge);
        // The cache key is only the position. Reading the same position with a different length
        // compares the bytes again.
        if (!_texte.TryGetValue(platz, out var eintrag))
        {
            eintrag = new Texteintrag();
            _texte[platz] = eintrag;
        }
        else if (eintrag.Laenge == laenge && roh.SequenceEqual(eintrag.Roh.AsSpan(0, laenge)))
            return eintrag.Text;

        // A new string is made only when the bytes at this position have changed since the last
        // read.
        if (eintrag.Roh.Length < laenge) eintrag.Roh = new byte[laenge];
        roh.CopyTo(eintrag.Roh);
        eintrag.Laenge = laenge;
        return eintrag.Text = System.Text.Encoding.UTF8.GetString(roh);
    }

    /// <summary>Die zuletzt gelesenen Bytes einer Stelle und ihr Text.</summary>
    private sealed class Texteintrag
    {
        public byte[] Roh = new byte[64];
        /// <summary>
        /// A length of -1 never matches, so the first read always decodes.
        /// </summary>
        public int Laenge = -1;
        public string Text = "";
    }
}
