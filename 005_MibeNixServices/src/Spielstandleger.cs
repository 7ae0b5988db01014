/*
 * Lists the save states from two local profile folders per game, repairs recent saves and writes
 * own jobs into a chosen save's game.sii as plain text. Lokal yields the two roots: the game's
 * account folder and a sibling "steam_profiles". Speicherstandbearbeiter enumerates profiles and
 * saves under those roots and reads and writes the file text. Spielstandschreiber checks that text
 * and transforms it. LegeEigen and Lege share one sequence: check the file exists, read it,
 * require text format, transform, write back. Both turn I/O, access, crypto and data-format
 * exceptions into a failure result that asks for a retry.
 */
namespace MibeNix.Services;

using MibeNix.Contracts.Dispo;

/// <summary>Listet die Speicherstände beider lokalen Profil-Ordner und trägt eigene Fahrten ein, reiner Text.</summary>
public sealed class Spielstandleger
{
    /// Alle Speicherstände der lokalen Profile. Vorn stehen die des aktiven Profils, danach
    /// gilt die Zeit des Schreibens, der neueste zuerst.
    public IReadOnlyList<(Spielerprofil Profil, Speicherstand Stand, bool Aktiv)> Staende(bool ats)
    {
        // Read once and compared against each profile's path, so every save of a profile gets the
        // same Aktiv flag.
        var aktiv = Spielkonto.AktiverProfilordner(ats);
        var liste = new List<(Spielerprofil Profil, Speicherstand Stand, bool Aktiv)>();
        foreach (var profil in Speicherstandbearbeiter.Profile(Lokal(ats)))
        {
            var dieses = Spielkonto.IstAktiv(profil.Pfad, aktiv);
            foreach (var stand in Speicherstandbearbeiter.Staende(profil))
                liste.Add((profil, stand, dieses));
        }
        // Sorting descending on a bool puts true first, then newest write time. Example: active
        // saves at 10:00 and 09:00 and an inactive one at 11:00 come out as active 10:00, active
        // 09:00, inactive 11:00.
        return [.. liste.OrderByDescending(eintrag => eintrag.Aktiv)
            .ThenByDescending(eintrag => eintrag.Stand.Geschrieben)];
    }

    /// <summary>
    /// Macht die Spielstände beider Spiele lesbar und räumt aus den Ständen der letzten
    /// 14 Tage kaputte eigene Angebote heraus.
    /// </summary>
    public int Repariere()
    {
        // A save written 15 days ago is skipped and one written 13 days ago is checked.
        var grenze = DateTime.Now.AddDays(-14);
        var verbessert = 0;
        // Binär gespeicherte Stände werden zuerst lesbar gemacht.
        foreach (var ats in new[] { false, true })
            verbessert += Speicherstandbearbeiter.MachLesbar(Speicherstandbearbeiter.Wurzeln(ats));
        foreach (var ats in new[] { false, true })
        foreach (var profil in Speicherstandbearbeiter.Profile(Lokal(ats)))
        foreach (var stand in Speicherstandbearbeiter.Staende(profil))
        {
            if (stand.Geschrieben < grenze)
                continue;
            // Counts only saves whose game.sii was actually rewritten.
            if (RepariereStand(Path.Combine(stand.Pfad, "game.sii")))
                verbessert++;
        }
        return verbessert;
    }

    /// Räumt aus der Datei die eigenen Angebote heraus.
    /// Nur eine Datei reparieren, in der auch tatsächlich ein gescheitertes Angebot steht.
    private static bool RepariereStand(string pfad)
    {
        try
        {
            var text = Speicherstandbearbeiter.LiesKlartext(pfad);
            // An unreadable file is skipped and not counted.
            if (text is null)
                return false;
            // A binary save, or a text save without broken offers, stays untouched on disk.
            if (!Spielstandschreiber.IstText(text) || !Spielstandschreiber.HatKaputteAngebote(text))
                return false;
            // The written text has all own offers removed, not just the broken ones.
            Speicherstandbearbeiter.ErsetzeKlartext(pfad,
                Spielstandschreiber.OhneEigeneAngebote(text));
            return true;
        }
        catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException
            or System.Security.Cryptography.CryptographicException or InvalidDataException)
        {
            // Only these exception types are swallowed, so Repariere goes on with the next save.
            // Any other exception escapes the loop.
            return false;
        }
    }

    /// <summary>
    /// The checks run in order. A save that is still binary while text format is already configured
    /// needs a fresh save. The config is only changed while the game is not running. The last two
    /// messages report whether StelleTextformatEin succeeded.
    /// </summary>
    private static string Formathinweis(bool ats)
    {
        if (Spielkonfiguration.HatTextformat(ats))
            return "Dieser Spielstand ist noch im alten Format gespeichert. "
                + "Speichere im Spiel einmal neu, lies die Liste neu ein und wähle den neuen Stand.";
        if (Spielfenster.Laeuft(ats))
            return "Dein Spiel speichert im Binärformat, das kann die App nicht lesen. Beende das "
                + "Spiel ganz und drück hier noch einmal, dann stellt die App das Speicherformat um.";
        if (!Spielkonfiguration.StelleTextformatEin(ats))
            return "Dein Spiel speichert im Binärformat, das kann die App nicht lesen. Die App "
                + "konnte die config.cfg nicht ändern. Trag dort selbst die Zeile "
                + "uset g_save_format \"2\" ein, bei geschlossenem Spiel.";
        return "Dein Spiel speichert im Binärformat, das kann die App nicht lesen. Die App hat das "
            + "Speicherformat jetzt auf Text umgestellt. Starte das Spiel, speichere einmal, lies die "
            + "Liste neu ein und leg die Fahrten dann noch einmal rein.";
    }

    private static IReadOnlyList<string> Lokal(bool ats)
    {
        var ordner = Spielkonto.Ordner(ats);
        // If GetDirectoryName returns null, the fallback joins steam_profiles onto ordner itself.
        // Example: "C:\x\profiles" gives "C:\x\steam_profiles".
        return [ordner, Path.Combine(Path.GetDirectoryName(ordner) ?? ordner, "steam_profiles")];
    }

    /// Trägt eine eigene Fahrt in den gewählten Speicherstand ein.
    public Spielstandergebnis LegeEigen(Spielstandauftrag auftrag, string ordner, bool schnellspeicher)
    {
        var pfad = Path.Combine(ordner, "game.sii");
        // Spiel 1 selects the ats variant; every other value selects the other game.
        var ats = auftrag.Spiel == 1;
        try
        {
            // Checked before reading so that a deleted save gets its own message instead of
            // falling into the exception branch.
            if (!File.Exists(pfad))
                return new(false, "Diesen Spielstand gibt es nicht mehr. Lies die Liste neu ein.");
            var text = Speicherstandbearbeiter.LiesKlartext(pfad);
            if (text is null)
                return new(false, "Der Spielstand lässt sich nicht lesen.");
            if (!Spielstandschreiber.IstText(text))
                return new(false, Formathinweis(ats));
            var ergebnis = Spielstandschreiber.LegeEigenen(text, auftrag);
            // A failed writer result is passed through unchanged and the file is not written.
            if (!ergebnis.Erfolg)
                return ergebnis;
            Speicherstandbearbeiter.ErsetzeKlartext(pfad, ergebnis.Klartext);
            // The next step depends on whether the game is running and whether a quicksave was
            // chosen.
            var weiter = Spielfenster.Laeuft(ats)
                ? schnellspeicher ? "Drück jetzt im Spiel Schnellladen."
                    : "Lade jetzt im Spiel genau diesen Stand."
                : "Starte das Spiel und lade genau diesen Stand.";
            // Speichert der Nutzer vor dem Laden, ist der eingetragene Auftrag wieder weg.
            return new(true, weiter + " " + ergebnis.Text + " Dort Motor aus und Enter, dann wirst du "
                + "beladen. Speichere vorher nicht im Spiel, sonst ist der Auftrag wieder weg.");
        }
        catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException
            or System.Security.Cryptography.CryptographicException or InvalidDataException)
        {
            return new(false, "Der Spielstand ließ sich nicht schreiben. Ist das Spiel gerade am "
                + "Speichern? Versuch es gleich noch einmal.");
        }
    }

    /// Trägt alle offenen eigenen Fahrten in einem Zug in den gewählten Speicherstand ein.
    public Spielstandergebnis Lege(IReadOnlyList<Spielstandauftrag> auftraege, string ordner, bool schnellspeicher)
    {
        // An empty list returns before any file access.
        if (auftraege.Count == 0)
            return new(false, "Keine beladene Fahrt offen.");
        var pfad = Path.Combine(ordner, "game.sii");
        try
        {
            if (!File.Exists(pfad))
                return new(false, "Diesen Spielstand gibt es nicht mehr. Lies die Liste neu ein.");
            var text = Speicherstandbearbeiter.LiesKlartext(pfad);
            if (text is null)
                return new(false, "Der Spielstand lässt sich nicht lesen.");
            if (!Spielstandschreiber.IstText(text))
                return new(false, Formathinweis(auftraege[0].Spiel == 1));
            var ergebnis = Spielstandschreiber.LegeAlle(text, auftraege);
            if (!ergebnis.Erfolg)
                return ergebnis;
            Speicherstandbearbeiter.ErsetzeKlartext(pfad, ergebnis.Klartext);
            var ats = auftraege[0].Spiel == 1;
            var weiter = Spielfenster.Laeuft(ats)
                ? schnellspeicher ? "Drück jetzt im Spiel Schnellladen, dann stehen sie bei den Startfirmen im Frachtmarkt."
                    : "Lade jetzt im Spiel genau diesen Stand, dann stehen sie bei den Startfirmen im Frachtmarkt."
                : "Starte das Spiel und lade genau diesen Stand, dann stehen sie bei den Startfirmen im Frachtmarkt.";
            // Here the writer's text comes before the instruction, the reverse of LegeEigen.
            return new(true, ergebnis.Text + " " + weiter + " Speichere vorher nicht im Spiel, "
                + "sonst ist es wieder weg. Die Angebote gelten einen Spieltag, danach legst du sie einfach noch einmal.");
        }
        catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException
            or System.Security.Cryptography.CryptographicException or InvalidDataException)
        {
            // The file may be locked while the game is writing it, so the message suggests trying
            // again.
            return new(false, "Der Spielstand ließ sich nicht schreiben. Ist das Spiel gerade am "
                + "Speichern? Versuch es gleich noch einmal.");
        }
    }
}
