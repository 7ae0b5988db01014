/*
 * Shows and changes one company's XP in the admin panel. A command stores one of four actions in
 * _xpAktion and opens the shared dialog. The dialog's title, sentence, button text and danger flag
 * all come from that field, as does whether it asks for a reward or a number, so the field must be
 * set before they are read. FuehreXpdialogAusAsync builds an Xpeingriff, checks it with Xpregeln,
 * asks for confirmation and sends it. It then hands the returned Xpstand to UebernimmXp, which
 * rebuilds every display text and both lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using System.Globalization;

namespace MibeNix.ViewModels;

/// <summary>
///     Abokarten, XP einer Firma, Tickets und Sperren.
/// </summary>
public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>Zieht die Lesesicht an den frischen Stand ran.</summary>
    private void UebernimmXp(Xpstand stand)
    {
        XpVerfuegbar = stand.Verfuegbar;
        XpGeladen = true;
        XpLevelText = $"Level {stand.Level}";
        XpGesamtText = stand.Xp.ToString("N0", Xpkultur) + " XP";
        XpHoechstesText = $"Höchstes Level {stand.HoechstesLevel}";
        // Width of the current level band. For example, thresholds of 1000 and 2000 give a width
        // of 1000.
        long breite = stand.SchwelleNaechstes - stand.SchwelleLevel;
        // With 1500 XP in that band the bar shows (1500-1000)/1000 = 0.5. With no next level, or a
        // width of zero, it shows full, which also avoids dividing by zero. The clamp keeps values
        // from outside the band within 0 to 1.
        XpFortschritt = stand.XpBisNaechstes <= 0 || breite <= 0
            ? 1
            : Math.Clamp((double)(stand.Xp - stand.SchwelleLevel) / breite, 0, 1);
        XpNaechsteText = stand.XpBisNaechstes > 0
            ? $"Noch {stand.XpBisNaechstes.ToString("N0", Xpkultur)} XP bis Level {stand.Level + 1} (" +
              $"{stand.SchwelleNaechstes.ToString("N0", Xpkultur)} XP)"
            : "Höchstes Level erreicht";
        // Both lists are cleared and refilled from the new state, so entries from a previously
        // loaded state never remain.
        XpEintraege.Clear();
        foreach (Xpeintrag eintrag in stand.Letzte)
        {
            // Zeitpunkt is treated as UTC whatever its Kind, then converted to local time. A "+"
            // is added only above zero, because negative values already carry their minus from
            // formatting. The last flag is true for zero or gains.
            XpEintraege.Add(new Xpzeile(
                DateTime.SpecifyKind(eintrag.Zeitpunkt, DateTimeKind.Utc).ToLocalTime()
                    .ToString("dd.MM. HH:mm", CultureInfo.InvariantCulture),
                eintrag.Quellentext,
                (eintrag.Xp > 0 ? "+" : "") + eintrag.Xp.ToString("N0", Xpkultur),
                eintrag.Grund, eintrag.Von, eintrag.Xp >= 0));
        }
        XpEintraegeLeer = XpEintraege.Count == 0;
        XpFreischaltungen.Clear();
        foreach (Xpfreischaltung freischaltung in stand.Freischaltungen)
        {
            // Only Art 1 counts as unlocked; every other value is shown as locked.
            bool frei = freischaltung.Art == 1;
            // Uses the catalogue name when Xpregeln knows the key, otherwise the raw key.
            XpFreischaltungen.Add(new Xpsperrzeile(
                Xpregeln.Finde(freischaltung.Schluessel)?.Name ?? freischaltung.Schluessel,
                frei ? "Freigeschaltet" : "Gesperrt", freischaltung.Grund, frei));
        }
        XpFreischaltungenLeer = XpFreischaltungen.Count == 0;
    }

    /// <summary>Aktion setzen, die Belohnungen angleichen, danach den Dialog.</summary>
    private void FrageXp(string aktion)
    {
        _xpAktion = aktion;
        // Only the reward actions refill the choice list; the number actions leave DialogAuswahl
        // as it was.
        if (aktion is "freischalten" or "sperren")
        {
            List<Dialogwahl> katalog = [];
            katalog.AddRange(Xpregeln.Katalog.Select(b => new Dialogwahl(
                b.Level, $"{b.Name}, ab Level {b.Level}", b.Schluessel)));
            DialogAuswahl = [.. katalog];
            // Preselects the first reward. An empty catalogue leaves null, which the run method
            // rejects.
            DialogGewaehlt = DialogAuswahl.FirstOrDefault();
        }
        OeffneDialog(Firmendialog.Xp);
    }

    [RelayCommand]
    private void FrageXpVergeben() => FrageXp("vergeben");

    [RelayCommand]
    private void FrageXpAbziehen() => FrageXp("abziehen");

    [RelayCommand]
    private void FrageXpFreischalten() => FrageXp("freischalten");

    [RelayCommand]
    private void FrageXpSperren() => FrageXp("sperren");

    /// <summary>Freischalten und sperren wählen eine Belohnung, vergeben und abziehen eine Zahl.</summary>
    private bool XpMitAuswahl => _xpAktion is "freischalten" or "sperren";

    /// <summary>
    /// Any action other than the first three falls through to the lock texts, here and in the two
    /// switches below.
    /// </summary>
    private string XpDialogTitel => _xpAktion switch
    {
        "vergeben" => "XP vergeben",
        "abziehen" => "XP abziehen",
        "freischalten" => "Belohnung freischalten",
        _ => "Belohnung sperren"
    };

    private string XpDialogSatz => _xpAktion switch
    {
        "vergeben" => "Zum Beispiel nach einem Fehler in der Berechnung. Das Level steigt, eine Nachricht geht an die Firma. Steht mit Grund im Verlauf der XP.",
        "abziehen" => "Zum Beispiel bei Betrug. Freigeschaltetes bleibt, das höchste Level geht nie zurück. Steht mit Grund im Verlauf der XP.",
        "freischalten" => "Die Firma bekommt die Belohnung, egal welches Level sie hat. Steht mit Grund bei den Freischaltungen.",
        _ => "Die Firma kann die Belohnung nicht mehr nutzen, auch wenn ihr Level reicht. Steht mit Grund bei den Freischaltungen."
    };

    private string XpDialogKnopf => _xpAktion switch
    {
        "vergeben" => "Vergeben",
        "abziehen" => "Abziehen",
        "freischalten" => "Freischalten",
        _ => "Sperren"
    };

    private bool XpGefaehrlich => _xpAktion is "abziehen" or "sperren";

    /// <summary>
    ///     Vergeben, abziehen, freischalten und sperren.
    /// </summary>
    private async Task<bool> FuehreXpdialogAusAsync(int id, string name, string grund)
    {
        // Starts with 0 XP and an empty key. Only the field the action needs is filled in below
        // through with.
        Xpeingriff eingriff = new(_xpAktion, 0, "", grund);
        string anordnung;
        if (XpMitAuswahl)
        {
            Dialogwahl belohnung = DialogGewaehlt;
            // Returns false without setting an error text when no reward is selected.
            if (belohnung is null) { return false; }
            eingriff = eingriff with { Schluessel = belohnung.Kennung };
            anordnung = $"{Xpregeln.Finde(belohnung.Kennung)?.Name ?? belohnung.Kennung} für " +
                        $"{name} {(_xpAktion == "sperren" ? "sperren" : "freischalten")}";
        }
        else
        {
            // Accepts 1 to 1,000,000. Input such as 0, 1000001 or text that does not parse sets
            // DialogFehler instead.
            if (!LiesGanz(DialogBetrag, out int xp) || xp is < 1 or > 1000000)
            {
                DialogFehler = "Die XP müssen zwischen 1 und " +
                               1000000.ToString("N0", Xpkultur) + " liegen.";
                return false;
            }
            eingriff = eingriff with { Xp = xp };
            anordnung = $"{xp.ToString("N0", Xpkultur)} XP {(_xpAktion == "vergeben" ? "an" : "von")} " +
                        $"{name} {(_xpAktion == "vergeben" ? "vergeben" : "abziehen")}";
        }

        // A null result means the rules found no problem. Any text is shown as the dialog error.
        string fehler = Xpregeln.Eingriffsfehler(eingriff);
        if (fehler is not null)
        {
            DialogFehler = fehler;
            return false;
        }
        // If the confirmation is declined, nothing is sent and the method returns false.
        if (!await _oberflaeche.FrageAsync(XpDialogTitel,
            $"{anordnung}. Grund: {grund}. Wirklich ausführen?")) { return false; }

        // The server's answer replaces the whole displayed state, and Meldung is set only after
        // that call returns.
        Xpstand stand = await _api.SpeditionXpEingreifenAsync(id, eingriff);
        UebernimmXp(stand);
        Meldung = _xpAktion switch
        {
            "vergeben" => "XP vergeben.",
            "abziehen" => "XP abgezogen.",
            "freischalten" => "Belohnung freigeschaltet.",
            _ => "Belohnung gesperrt."
        };
        return true;
    }
}
