namespace MibeNix.Aktualisierung;

/// <summary>
/// Hat der letzte turnusmaessige Update-Lauf einer App etwas nicht geschafft, merkt er es sich hier, damit der naechste Start es dem Nutzer sagen kann.
/// </summary>
public static class Updatefehler
{
    private static string? _grund;
    /// <summary>
    /// Guards a one-time file read per process; the cached _grund is returned afterwards even
    /// though the file is gone.
    /// </summary>
    private static bool _gelesen;

    /// <summary>Ob der Grund in diesem Prozess schon einmal ausgegeben wurde.</summary>
    private static bool _gemeldet;

    private static string Pfad => Path.Combine(Ordner, "updatefehler.txt");

    /// <summary>
    /// Der Ordner, in dem der Grund abgelegt wird; laesst sich von aussen setzen.
    /// </summary>
    public static string Ordner { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MibeNix");

    /// <summary>Merkt sich den Grund fuer den naechsten Start.</summary>
    public static void Schreibe(string grund)
    {
        try
        {
            // Creating the folder first lets the write succeed on a first run before the folder
            // exists.
            Directory.CreateDirectory(Ordner);
            File.WriteAllText(Pfad, grund);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Ein Fehler, der sich nicht melden laesst, darf den Lauf nicht zusaetzlich zum Fehlschlag bringen.
        }
    }

    /// <summary>Liest den letzten Grund und raeumt ihn dabei weg, damit derselbe Hinweis nicht bei jedem weiteren Start kommt.</summary>
    public static string? Letzter
    {
        get
        {
            if (_gelesen)
                return _grund;
            // Set before reading, so a failed read is not retried until Vergiss is called.
            _gelesen = true;
            try
            {
                if (!File.Exists(Pfad))
                    return null;
                var grund = File.ReadAllText(Pfad).Trim();
                _grund = grund.Length > 0 ? grund : null;
                // Deleted only after a successful read, so a reason is reported on one start, not
                // every start; an empty file is deleted too and yields null.
                File.Delete(Pfad);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Ohne Lesezugriff gibt es den Hinweis eben nicht zu zeigen, statt die App an ihrem eigenen Hinweis zu zerreissen.
                return _grund;
            }
            return _grund;
        }
    }

    /// <summary>Der letzte Grund genau einmal; jeder weitere Aufruf liefert null.</summary>
    public static string? Ungemeldet()
    {
        if (_gemeldet)
            return null;
        var grund = Letzter;
        // Stays false when no reason exists, so a later call can still pick one up after Vergiss.
        _gemeldet = grund is not null;
        return grund;
    }

    /// <summary>Setzt den gemerkten Zustand zurueck, damit der Grund neu gelesen wird.</summary>
    public static void Vergiss()
    {
        // All three flags are cleared together; leaving _gelesen set would keep returning the old
        // cached reason.
        _grund = null;
        _gelesen = false;
        _gemeldet = false;
    }
}
