using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace MibeNix.Services;

/// <summary>Geld und Erfahrung in den SII-Dateien finden und setzen.</summary>
public static class Speicherstandbearbeiter
{
    /// <summary>So viele Sicherungen bleiben je Datei erhalten, ältere werden gelöscht.</summary>
    private const int BehalteSicherungen = 5;

    /// <summary>Macht eine Sicherung von jeder anderen Datei unterscheidbar, auch neben den SII-Dateien des Spiels.</summary>
    private const string Sicherungsmarke = ".sicherung-";

    /// <summary>Die höchste Erfahrung, die gesetzt werden darf.</summary>
    public const long HoechsteErfahrung = 140500;

    /// <summary>Der Eintrag in screen_access_list, der beim Setzen der Erfahrung entfernt wird.</summary>
    private const string Faehigkeitensperre = "screen.skills";

    /// <summary>Die Steam-Nummern der beiden Spiele.</summary>
    private const string Ets2AppId = "227300";
    private const string AtsAppId = "270880";

    /// <summary>Der Prüfwert beginnt hinter der Kennung ScsC an dieser Stelle.</summary>
    private const int PruefwertAb = 4;

    /// <summary>Und ist 32 Bytes lang.</summary>
    private const int PruefwertLang = 32;

    /// <summary>Schaltet die Suche nach Konten in der Steam Cloud ab.</summary>
    public static bool SteamDurchsuchen { get; set; } = true;

    /// <summary>Alle Ordner, in denen Spielerprofile liegen: der normale Ordner des Spiels und der der Steam Cloud, falls Steam das abgelegt hat.</summary>
    public static IReadOnlyList<string> Wurzeln(bool ats)
    {
        var spiel = Spielkonto.Ordner(ats);
        var wurzeln = new List<string>
        {
            spiel,
            Path.Combine(Path.GetDirectoryName(spiel) ?? spiel, "steam_profiles"),
        };

        if (SteamDurchsuchen && Steamordner() is { } steam)
            wurzeln.AddRange(Steamwolke(steam, ats));
        return wurzeln;
    }

    /// <summary>Die Profilordner der Steam Cloud unter jedem Konto im Steamordner.</summary>
    public static IReadOnlyList<string> Steamwolke(string steam, bool ats)
    {
        var konten = Path.Combine(steam, "userdata");
        var wurzeln = new List<string>();
        try
        {
            if (!Directory.Exists(konten))
                return wurzeln;
            // An access error ends the scan but keeps the folders found so far.
            foreach (var konto in Directory.EnumerateDirectories(konten))
            {
                var wurzel = Path.Combine(konto, ats ? AtsAppId : Ets2AppId, "remote", "profiles");
                if (Directory.Exists(wurzel))
                    wurzeln.Add(wurzel);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
        return wurzeln;
    }

    /// <summary>Wo Steam liegt: aus der Registrierung des aktuellen Nutzers, ohne Adminrechte lesbar.</summary>
    private static string? Steamordner()
    {
        try
        {
            // A missing key or value, or one that is not a string naming an existing folder, gives
            // null.
            return Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null) is string wert && Directory.Exists(wert) ? wert : null;
        }
        catch (Exception ex) when (ex is System.Security.SecurityException or IOException)
        {
            return null;
        }
    }

    /// <summary>Ob der Pfad in der Steam Cloud liegt: unter steam_profiles oder unter userdata und remote.</summary>
    public static bool IstWolke(string pfad)
    {
        // Segments are compared ignoring case; steam_profiles anywhere, or both userdata and
        // remote anywhere, marks the path as cloud.
        var teile = Path.GetFullPath(pfad).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return teile.Contains("steam_profiles", StringComparer.OrdinalIgnoreCase)
            || (teile.Contains("userdata", StringComparer.OrdinalIgnoreCase) && teile.Contains("remote", StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>Alle Profile mit einem Ordner save, nach Namen sortiert.</summary>
    public static IReadOnlyList<Spielerprofil> Profile(IEnumerable<string> wurzeln)
    {
        var profile = new List<Spielerprofil>();
        foreach (var wurzel in wurzeln)
        {
            foreach (var ordner in Unterordner(wurzel))
            {
                if (Directory.Exists(Path.Combine(ordner, "save")))
                    profile.Add(new Spielerprofil(Profilname(Path.GetFileName(ordner)), ordner));
            }
        }
        return profile.OrderBy(profil => profil.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>Der neueste zuerst.</summary>
    public static IReadOnlyList<Speicherstand> Staende(Spielerprofil profil)
    {
        var staende = new List<Speicherstand>();
        foreach (var ordner in Unterordner(Path.Combine(profil.Pfad, "save")))
        {
            var spieldatei = Path.Combine(ordner, "game.sii");
            if (!File.Exists(spieldatei))
                continue;
            var info = LiesKlartext(Path.Combine(ordner, "info.sii"));
            // Without a readable info.sii, money and experience are null and the name is empty.
            // The date always comes from game.sii.
            staende.Add(new Speicherstand(Path.GetFileName(ordner), ordner, File.GetLastWriteTime(spieldatei),
                info is null ? null : LiesImBlock(info, "save_container", "info_money_account"),
                info is null ? null : LiesImBlock(info, "save_container", "info_players_experience"),
                info is null ? "" : LiesTextImBlock(info, "save_container", "name")));
        }
        return staende.OrderByDescending(stand => stand.Geschrieben).ToList();
    }

    private sealed record Feldwert(string Block, string Feld, long Wert);

    /// <summary>Setzt Geld und Erfahrung in einem Stand und spiegelt beide Zahlen in info.sii, die Erfahrung auch im Profil.</summary>
    public static void Setze(Speicherstand stand, Spielerprofil profil, long? geld, long? erfahrung)
    {
        // With nothing to set, no file is read, backed up or written.
        if (geld is null && erfahrung is null)
            return;
        if (IstWolke(profil.Pfad))
            throw new InvalidDataException("Profile in der Steam Cloud werden nicht geändert.");
        if (geld is < 0)
            throw new ArgumentOutOfRangeException(nameof(geld));
        // Experience may range from 0 up to and including HoechsteErfahrung.
        if (erfahrung is < 0 or > HoechsteErfahrung)
            throw new ArgumentOutOfRangeException(nameof(erfahrung));

        var stand_ = new List<Feldwert>();
        var profil_ = new List<Feldwert>();
        var info = new List<Feldwert>();
        if (geld is { } g) { stand_.Add(new Feldwert("bank", "money_account", g)); info.Add(new Feldwert("save_container", "info_money_account", g)); }
        // Experience goes to the save, the info summary and the profile cache; money only to save
        // and info.
        if (erfahrung is { } e)
        {
            stand_.Add(new Feldwert("economy", "experience_points", e));
            info.Add(new Feldwert("save_container", "info_players_experience", e));
            profil_.Add(new Feldwert("user_profile", "cached_experience", e));
        }

        // Beim Setzen der Erfahrung fällt die Fähigkeitensperre aus der Liste der Bildschirme.
        var spiel = Geaendert(Path.Combine(stand.Pfad, "game.sii"), stand_, erfahrung is null ? null : text => OhneSperre(text, Faehigkeitensperre))
            ?? throw new InvalidDataException("Geld oder Erfahrung stehen nicht im Speicherstand.");
        // Erst alle Dateien vorbereiten, dann alle sichern, dann alle schreiben.
        var bereit = new List<(string Pfad, byte[] Inhalt)> { (Path.Combine(stand.Pfad, "game.sii"), spiel) };
        // info.sii and profile.sii are optional and are left out silently if missing, unreadable
        // or lacking a field. A gap in game.sii instead aborts before any backup exists.
        AddiereWennVorhanden(bereit, Path.Combine(stand.Pfad, "info.sii"), info);
        AddiereWennVorhanden(bereit, Path.Combine(profil.Pfad, "profile.sii"), profil_);

        // One timestamp for all files gives the backups of one change the same suffix.
        var zeit = DateTime.Now;
        foreach (var (pfad, _) in bereit)
            Sichere(pfad, zeit);
        foreach (var (pfad, inhalt) in bereit)
            Schreibe(pfad, inhalt);
    }

    private static void AddiereWennVorhanden(List<(string Pfad, byte[] Inhalt)> liste, string pfad, List<Feldwert> felder)
    {
        if (felder.Count == 0)
            return;
        if (Geaendert(pfad, felder) is { } inhalt)
            liste.Add((pfad, inhalt));
    }

    /// <summary>Ersetzt die Zahlen der Felder im entpackten Text und prüft das Ergebnis durch erneutes Entpacken; <see langword="null"/>, wenn Datei, Inhalt oder Feld fehlt.</summary>
    private static byte[]? Geaendert(string pfad, List<Feldwert> felder, Func<string, string>? zusatz = null)
    {
        if (!File.Exists(pfad))
            return null;
        var roh = Spielkonto.Entpacke(File.ReadAllBytes(pfad));
        if (roh is null)
            return null;
        // Latin1 maps each byte to one char and back, so every byte outside the edited numbers
        // round-trips unchanged, whatever encoding the file uses.
        var text = Encoding.Latin1.GetString(roh);

        foreach (var feld in felder)
        {
            if (FeldImBlock(text, feld.Block, feld.Feld) is not var (zahl, ende))
                return null;
            // Everything from after the colon to the line end becomes one space and the number,
            // and a trailing carriage return stays. Example: " money_account: 1200" set to 500000
            // gives " money_account: 500000". Each field is searched again in the changed text, so
            // earlier replacements cannot shift its offsets.
            text = text[..zahl] + " " + feld.Wert.ToString(CultureInfo.InvariantCulture) + text[ende..];
        }
        if (zusatz is not null)
            text = zusatz(text);

        var neu = Encoding.Latin1.GetBytes(text);
        // The new bytes are unpacked again and every field is read back. Nothing is written unless
        // each target value comes back exactly.
        var gegen = Encoding.Latin1.GetString(Spielkonto.Entpacke(neu) ?? throw new InvalidDataException("Die Gegenprobe ist fehlgeschlagen."));
        foreach (var feld in felder)
            if (LiesImBlock(gegen, feld.Block, feld.Feld) != feld.Wert)
                throw new InvalidDataException("Die Gegenprobe ist fehlgeschlagen.");
        // Running the extra step again on the re-read text must change nothing. OhneSperre returns
        // its input unchanged once the entry is gone, so any change means the entry survived.
        if (zusatz is not null && zusatz(gegen) != gegen)
            throw new InvalidDataException("Die Gegenprobe ist fehlgeschlagen.");
        return neu;
    }

    /// <summary>Streicht den Eintrag aus screen_access_list im Block economy und zählt Anzahl und Stellen neu.</summary>
    private static string OhneSperre(string text, string eintrag)
    {
        string Wert(string zeile) => zeile[(zeile.IndexOf(':') + 1)..].Trim();
        // Only the first economy block counts, found at a line start, and it ends at the first
        // line starting with a closing brace. Without either, the text comes back unchanged.
        var anfang = text.IndexOf("\neconomy : ", StringComparison.Ordinal);
        var ende = anfang < 0 ? -1 : text.IndexOf("\n}", anfang, StringComparison.Ordinal);
        if (ende < 0)
            return text;
        var zeilen = text[anfang..ende].Split('\n');
        var bisher = zeilen.Where(zeile => zeile.StartsWith(" screen_access_list[", StringComparison.Ordinal)).Select(Wert).ToList();
        // Values keep their quotes, so the entry is compared in quoted form.
        var ohne = bisher.Where(wert => wert != "\"" + eintrag + "\"").ToList();
        // Returning the same string when the entry is absent is what the check in Geaendert relies
        // on.
        if (ohne.Count == bisher.Count)
            return text;

        var weiter = new List<string>();
        var stelle = 0;
        // The count line gets the new total, and indexed lines are renumbered from 0 with the
        // remaining values in their old order. One surplus line per removed value is dropped.
        // Example: three entries with the lock at [1] become two, [0] keeps the old [0] and [1]
        // takes the old [2].
        foreach (var zeile in zeilen)
        {
            // Splitting on \n leaves \r at line ends, which is put back so CRLF files keep their
            // line endings.
            var ende2 = zeile.EndsWith('\r') ? "\r" : "";
            if (zeile.StartsWith(" screen_access_list:", StringComparison.Ordinal))
                weiter.Add(" screen_access_list: " + ohne.Count + ende2);
            else if (zeile.StartsWith(" screen_access_list[", StringComparison.Ordinal))
            {
                if (stelle < ohne.Count)
                    weiter.Add(" screen_access_list[" + stelle + "]: " + ohne[stelle] + ende2);
                stelle++;
            }
            else
                weiter.Add(zeile);
        }
        return text[..anfang] + string.Join('\n', weiter) + text[ende..];
    }

    /// <summary>Schreibt Profil- und Spielstanddateien ohne Prüfwert entpackt zurück; gibt die Anzahl der geschriebenen Dateien zurück.</summary>
    public static int MachLesbar(IEnumerable<string> wurzeln)
    {
        var anzahl = 0;
        foreach (var profil in Profile(wurzeln))
        {
            if (MachLesbar(Path.Combine(profil.Pfad, "profile.sii"))) anzahl++;
            foreach (var ordner in Unterordner(Path.Combine(profil.Pfad, "save")))
            {
                if (MachLesbar(Path.Combine(ordner, "game.sii"))) anzahl++;
                if (MachLesbar(Path.Combine(ordner, "info.sii"))) anzahl++;
            }
        }
        return anzahl;
    }

    private static bool MachLesbar(string pfad)
    {
        // Any read or unpack error counts as not rewritten, so one bad file does not stop the
        // others.
        try
        {
            // Only ScsC files with an all-zero check value are rewritten; every other file stays
            // as it is.
            if (!File.Exists(pfad) || !OhnePruefwert(pfad))
                return false;
            var roh = Spielkonto.Entpacke(File.ReadAllBytes(pfad));
            if (roh is null)
                return false;
            Schreibe(pfad, roh);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or InvalidDataException)
        {
            return false;
        }
    }

    /// <summary>Eine ScsC-Datei, deren Prüfwert nur aus Nullen besteht.</summary>
    private static bool OhnePruefwert(string pfad)
    {
        var kopf = new byte[PruefwertAb + PruefwertLang];
        // Files shorter than the 36-byte header are not treated as ScsC. Sharing ReadWrite lets
        // the file be read while another process holds it open.
        using (var datei = new FileStream(pfad, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            if (datei.ReadAtLeast(kopf, kopf.Length, throwOnEndOfStream: false) < kopf.Length)
                return false;
        return Encoding.ASCII.GetString(kopf, 0, 4) == "ScsC"
            && kopf.AsSpan(PruefwertAb, PruefwertLang).IndexOfAnyExcept((byte)0) < 0;
    }

    /// <summary>Sichert die Datei und ersetzt sie durch den Klartext.</summary>
    public static void ErsetzeKlartext(string pfad, string klartext)
    {
        Sichere(pfad, DateTime.Now);
        Schreibe(pfad, Encoding.Latin1.GetBytes(klartext));
    }

    /// <summary>Der entpackte Text; <see langword="null"/>, wenn die Datei fehlt oder das Entpacken scheitert.</summary>
    public static string? LiesKlartext(string pfad)
    {
        try
        {
            if (!File.Exists(pfad))
                return null;
            var roh = Spielkonto.Entpacke(File.ReadAllBytes(pfad));
            return roh is null ? null : Encoding.Latin1.GetString(roh);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or InvalidDataException)
        {
            return null;
        }
    }

    /// <summary>Die Zahl eines Felds im Block; <see langword="null"/>, wenn es fehlt oder keine Zahl ist.</summary>
    private static long? LiesImBlock(string text, string block, string feld)
    {
        if (FeldImBlock(text, block, feld) is not var (anfang, ende))
            return null;
        // The span still starts with the space after the colon, hence the trim; "1.5" or an empty
        // value gives null.
        return long.TryParse(text.AsSpan(anfang, ende - anfang).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var wert) ? wert : null;
    }

    /// <summary>Der Text eines Felds ohne Anführungszeichen; leer, wenn das Feld fehlt.</summary>
    private static string LiesTextImBlock(string text, string block, string feld)
        => FeldImBlock(text, block, feld) is var (anfang, ende) ? text.AsSpan(anfang, ende - anfang).Trim().Trim('"').ToString() : "";

    /// <summary>Der Ordnername ist der hexadezimal geschriebene Profilname; lässt er sich nicht lesen, bleibt der Ordnername.</summary>
    private static string Profilname(string ordner)
    {
        try
        {
            // Example: folder 4142 reads as AB. Odd length or non-hex characters keep the folder
            // name, as does an empty result or one with control characters.
            var text = Encoding.UTF8.GetString(Convert.FromHexString(ordner));
            return text.Length > 0 && !text.Any(char.IsControl) ? text : ordner;
        }
        catch (FormatException)
        {
            return ordner;
        }
    }

    private static string[] Unterordner(string wurzel)
    {
        try
        {
            return Directory.Exists(wurzel) ? Directory.GetDirectories(wurzel) : [];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    /// <summary>Anfang und Ende des Werts eines Felds im ersten Block dieses Namens; das Feld muss vor dem Ende des Blocks stehen.</summary>
    private static (int anfang, int ende)? FeldImBlock(string text, string block, string feld)
    {
        // The header must start a line as name, space, colon, space, so a block at the very start
        // of the text is not found. Without a closing brace line the field is searched to the end
        // of the text.
        var kopf = text.IndexOf("\n" + block + " : ", StringComparison.Ordinal);
        if (kopf < 0)
            return null;
        var ende = text.IndexOf("\n}", kopf, StringComparison.Ordinal);
        // Fields must be indented by exactly one space with the colon directly after the name.
        var marke = "\n " + feld + ":";
        var zeile = text.IndexOf(marke, kopf, StringComparison.Ordinal);
        if (zeile < 0 || (ende >= 0 && zeile > ende))
            return null;
        var anfang = zeile + marke.Length;
        var stelle = anfang;
        while (stelle < text.Length && text[stelle] is not ('\n' or '\r'))
            stelle++;
        return (anfang, stelle);
    }

    private static void Sichere(string pfad, DateTime zeit)
    {
        // The copy comes before the cleanup, so the new backup is among the five kept. The
        // fixed-width stamp makes ordinal descending name order newest first. A second backup
        // within the same second replaces the first because the name repeats.
        File.Copy(pfad, pfad + Sicherungsmarke + zeit.ToString("yyyyMMdd-HHmmss"), true);
        // Der Zeitstempel im Namen ordnet die Sicherungen; die neuesten bleiben.
        foreach (var alt in Directory.GetFiles(Path.GetDirectoryName(pfad) ?? "", Path.GetFileName(pfad) + ".sicherung-*").OrderByDescending(datei => datei, StringComparer.Ordinal).Skip(BehalteSicherungen))
            File.Delete(alt);
    }

    /// <summary>Erst daneben ablegen, dann ersetzen, damit nie eine halbe Datei bleibt.</summary>
    private static void Schreibe(string pfad, byte[] inhalt)
    {
        // A leftover .neu from an interrupted run is overwritten, and the move replaces the target
        // in one step.
        var neu = pfad + ".neu";
        File.WriteAllBytes(neu, inhalt);
        File.Move(neu, pfad, true);
    }
}
