/*
 * Drives the single modal dialog of the company admin page, whose mode is held in Firmendialog.
 * The Frage commands store the target row (vehicle, branch, member or cash booking), pre-fill the
 * inputs and open the dialog. The derived properties then pick the question text, button label,
 * danger styling and which inputs are visible for that mode. FuehreFirmendialogAusAsync validates
 * the reason and the mode's own input, calls the API, then closes the dialog and reloads the
 * company. An ApiException lands in DialogFehler, so the dialog stays open for correction. The XP
 * part clears and reloads its lists per company.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels;

/// <summary>Der Adminbereich: Firmenliste, Kasse und Verlauf auf die Rolle zugeschnitten.</summary>
public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>Die Frage im Dialog, je nach Knopf.</summary>
    public string DialogSatz => Firmendialog switch
    {
        Firmendialog.Sperren => "Niemand kann dann für sie fahren. Der Grund steht im Verlauf.",
        Firmendialog.Teambuchung => "Zum Beispiel eine Rückzahlung nach einem Fehler. Minus zieht Geld ab. Gebucht wird in der Kasse " + (KasseAts ? "ATS, $" : "ETS2, €") + ". Steht mit Grund in der Kasse und im Verlauf.",
        Firmendialog.Zurueckbuchen => _dialogBuchung is { } zu ? $"{zu.Betrag} vom {zu.Wann} ({zu.Zweck}) wird mit einer Gegenbuchung aufgehoben. Das geht nur einmal und steht im Verlauf." : "",
        Firmendialog.Firma => "Die Niederlassung steht danach bei der neuen Firma im Spiel. Fahrzeuge bleiben, wo sie sind.",
        Firmendialog.Ausbauten => "Nur nach einem Fehler, zum Beispiel wenn bezahlt wurde, der Platz aber fehlt. Steht im Verlauf.",
        Firmendialog.Kennzeichen => $"{_dialogFahrzeug?.Name} · {FirmaTitel}. Höchstens 16 Zeichen.",
        Firmendialog.Werkstatt => $"{_dialogFahrzeug?.Name} {_dialogFahrzeug?.Kennzeichen}. Ein offener Werkstattauftrag wird dabei storniert, Kosten und Teile gehen an die Spedition zurück.",
        Firmendialog.Loesen => $"{_dialogFahrzeug?.Name} {_dialogFahrzeug?.Kennzeichen} ist dann nicht mehr bei {_dialogFahrzeug?.Fahrer}.",
        Firmendialog.Zuweisen => $"{_dialogFahrzeug?.Name} {_dialogFahrzeug?.Kennzeichen}",
        Firmendialog.Panne => $"{_dialogFahrzeug?.Name} {_dialogFahrzeug?.Kennzeichen}. Die schweren Schäden gelten danach als behoben.",
        Firmendialog.Inhaber => "Zum Beispiel wenn der Inhaber nicht mehr da ist. Der neue Inhaber bekommt alle Rechte, der alte seine bisherige Rolle.",
        Firmendialog.Rolle => "Die Rolle des Inhabers gibt es nur über Inhaber wechseln.",
        Firmendialog.Entfernen => "Die Person verliert die Spedition und ihre Fahrzeuge. Ein laufender Auftrag wird abgebrochen.",
        Firmendialog.Aufloesen => "Alle Mitglieder verlieren die Spedition, die Kasse verfällt, Fahrzeuge und Niederlassungen sind weg. Lässt sich nicht rückgängig machen. Tipp zur Sicherheit den Namen der Spedition ein.",
        Firmendialog.Xp => XpDialogSatz,
        _ => "",
    };

    /// <summary>
    /// Button label per mode: Firma, Kennzeichen and Rolle share "Ändern", the XP mode delegates to
    /// XpDialogKnopf, and Keiner or any unlisted mode yields an empty label.
    /// </summary>
    public string DialogKnopf => Firmendialog switch
    {
        Firmendialog.Sperren => "Sperren",
        Firmendialog.Teambuchung => "Buchen",
        Firmendialog.Zurueckbuchen => "Zurückbuchen",
        Firmendialog.Firma or Firmendialog.Kennzeichen or Firmendialog.Rolle => "Ändern",
        Firmendialog.Ausbauten => "Speichern",
        Firmendialog.Werkstatt => "Herausholen",
        Firmendialog.Loesen => "Lösen",
        Firmendialog.Zuweisen => "Zuweisen",
        Firmendialog.Panne => "Beheben",
        Firmendialog.Inhaber => "Wechseln",
        Firmendialog.Entfernen => "Entfernen",
        Firmendialog.Aufloesen => "Endgültig auflösen",
        Firmendialog.Xp => XpDialogKnopf,
        _ => "",
    };

    /// <summary>Die Aktionen, die etwas rückgängig machen oder wegnehmen.</summary>
    public bool DialogGefaehrlich => Firmendialog is Firmendialog.Sperren or Firmendialog.Zurueckbuchen or Firmendialog.Loesen or Firmendialog.Entfernen or Firmendialog.Aufloesen
        || (Firmendialog == Firmendialog.Xp && XpGefaehrlich);
    /// <summary>
    /// Exact complement of DialogGefaehrlich, so for any mode exactly one of the two styles is
    /// active.
    /// </summary>
    public bool DialogNormal => !DialogGefaehrlich;
    /// <summary>
    /// In XP mode the amount box and the choice list are mutually exclusive: XpMitAuswahl decides
    /// which one shows, as ZeigeDialogAuswahl below applies the inverse test.
    /// </summary>
    public bool ZeigeDialogBetrag => Firmendialog == Firmendialog.Teambuchung || (Firmendialog == Firmendialog.Xp && !XpMitAuswahl);
    /// <summary>
    /// The same amount box holds XP points in XP mode and a money amount for a team booking, where
    /// a negative value withdraws.
    /// </summary>
    public string DialogBetragname => Firmendialog == Firmendialog.Xp ? "XP" : "Betrag, Minus zieht ab";
    public bool ZeigeDialogKennzeichen => Firmendialog == Firmendialog.Kennzeichen;
    public bool ZeigeDialogAuswahl => Firmendialog is Firmendialog.Firma or Firmendialog.Zuweisen or Firmendialog.Inhaber or Firmendialog.Rolle || (Firmendialog == Firmendialog.Xp && XpMitAuswahl);
    /// <summary>
    /// The default label only becomes visible for Rolle, because ZeigeDialogAuswahl is false for
    /// every other mode not named here.
    /// </summary>
    public string DialogAuswahlname => Firmendialog switch
    {
        Firmendialog.Firma => "Firma",
        Firmendialog.Zuweisen => "Fahrer",
        Firmendialog.Inhaber => "Neuer Inhaber",
        Firmendialog.Xp => "Belohnung",
        _ => "Neue Rolle",
    };
    public bool ZeigeDialogAusbau => Firmendialog == Firmendialog.Ausbauten;
    /// <summary>
    /// The typed company name is the confirmation checked by AufloesenBestaetigt before a
    /// dissolution is sent.
    /// </summary>
    public bool ZeigeDialogName => Firmendialog == Firmendialog.Aufloesen;
    /// <summary>
    /// Firma, Inhaber and Rolle ask for no reason, and their API calls below send none; every other
    /// open mode requires one.
    /// </summary>
    public bool ZeigeDialogGrund => Firmendialog is not (Firmendialog.Keiner or Firmendialog.Firma or Firmendialog.Inhaber or Firmendialog.Rolle);

    /// <summary>
    /// Resets the free-text inputs, but leaves DialogKennzeichen, DialogAuswahl, DialogGewaehlt and
    /// the Ausbau fields alone, so callers must set those before calling.
    /// </summary>
    private void OeffneDialog(Firmendialog art)
    {
        DialogBetrag = "";
        DialogGrund = "";
        DialogName = "";
        DialogFehler = "";
        // Passing through Keiner first means the property takes a different value even when the
        // requested mode is the one already open.
        Firmendialog = Firmendialog.Keiner;
        Firmendialog = art;
    }

    /// <summary>
    /// Closing only clears the mode; stored targets and inputs stay until the next Frage command
    /// overwrites them.
    /// </summary>
    [RelayCommand]
    private void SchliesseFirmendialog() => Firmendialog = Firmendialog.Keiner;

    [RelayCommand]
    private async Task FuehreFirmendialogAusAsync()
    {
        // Without a loaded company page there is no Id to act on, so the command does nothing.
        if (Firmenseite is not { } seite) return;
        DialogFehler = "";
        Fehler = "";
        Meldung = "";
        // The reason is checked only in modes that show the reason field, matching
        // ZeigeDialogGrund.
        if (ZeigeDialogGrund && !Speditionseingriffe.GrundTaugt(DialogGrund))
        {
            DialogFehler = Speditionseingriffe.Grundfehler;
            return;
        }
        var grund = DialogGrund.Trim();
        try
        {
            switch (Firmendialog)
            {
                case Firmendialog.Teambuchung:
                    // The entered amount is converted to cents and rounded, e.g. 12.34 becomes
                    // 1234 and -5 becomes -500. The same cent value is checked here and sent
                    // below.
                    if (!LiesDezimal(DialogBetrag, out var teambetrag) || !Speditionseingriffe.BetragTaugt((long)Math.Round(teambetrag * 100)))
                    {
                        DialogFehler = "Der Betrag darf nicht null sein und höchstens 100 Millionen.";
                        return;
                    }
                    // KasseAts selects which cash box is booked, the same choice DialogSatz shows
                    // as ATS/$ or ETS2/€.
                    await _api.SpeditionTeambuchenAsync(seite.Id,
                        new Teambuchung((long)Math.Round(teambetrag * 100), KasseAts, grund));
                    Meldung = "Buchung ist drin, steht im Verlauf.";
                    break;
                // Each when-guard needs the target stored by its Frage command. If it is null,
                // control falls to default and nothing is sent.
                case Firmendialog.Zurueckbuchen when _dialogBuchung is { } zu:
                    await _api.SpeditionZurueckbuchenAsync(seite.Id, zu.Buchung.Id, new Speditionsgrund(grund));
                    Meldung = "Zurückgebucht.";
                    break;
                // The company is identified by Kennung, because FrageFirmaAsync gives every choice
                // the Id 0.
                case Firmendialog.Firma when _dialogNiederlassung is { } niederlassung && DialogGewaehlt is { } firma:
                    await _api.AdminFirmaAendernAsync(seite.Id, niederlassung.Zeile.Id, firma.Kennung);
                    Meldung = $"Die Niederlassung in {niederlassung.Stadt} hat jetzt die Firma {firma.Name}.";
                    break;
                case Firmendialog.Ausbauten when _dialogNiederlassung is { } niederlassung:
                    // All four slot counts must parse as integers before anything is sent, while
                    // the fuel-station flag is passed as the bool it already is.
                    if (!LiesGanz(AusbauLkw, out var neuLkw) || !LiesGanz(AusbauAnhaenger, out var neuAnhaenger)
                        || !LiesGanz(AusbauWerkstatt, out var neuWerkstatt) || !LiesGanz(AusbauLager, out var neuLager))
                    {
                        DialogFehler = "Bitte in jedes Feld eine Zahl eintragen.";
                        return;
                    }
                    await _api.SpeditionAusbautenAsync(seite.Id, niederlassung.Zeile.Id,
                        new Ausbaukorrektur(neuLkw, neuAnhaenger, neuWerkstatt, neuLager, AusbauTank, grund));
                    Meldung = "Ausbauten in " + niederlassung.Stadt + " korrigiert.";
                    break;
                case Firmendialog.Kennzeichen when _dialogFahrzeug is { } fahrzeug:
                    // After KennzeichenTaugt passes, the plate is trimmed before sending, so
                    // surrounding spaces never reach the API.
                    if (!Kennzeichenregeln.KennzeichenTaugt(DialogKennzeichen))
                    {
                        DialogFehler = "Das Kennzeichen darf höchstens 16 Zeichen haben.";
                        return;
                    }
                    await _api.AdminKennzeichenAsync(fahrzeug.Fahrzeug.Id,
                        new Kennzeichenwunsch(fahrzeug.IstAnhaenger, DialogKennzeichen!.Trim(), grund));
                    Meldung = "Kennzeichen geändert.";
                    break;
                case Firmendialog.Werkstatt when _dialogFahrzeug is { } fahrzeug:
                    await _api.AdminFahrzeugAusWerkstattAsync(fahrzeug.Fahrzeug.Id,
                        new Fahrzeugeingriff(fahrzeug.IstAnhaenger, grund));
                    Meldung = fahrzeug.Name + " ist aus der Werkstatt.";
                    break;
                case Firmendialog.Loesen when _dialogFahrzeug is { } vorher:
                    await _api.AdminFahrzeugZuweisungLoesenAsync(vorher.Fahrzeug.Id,
                        new Fahrzeugeingriff(vorher.IstAnhaenger, grund));
                    Meldung = "Zuweisung gelöst.";
                    break;
                // fahrer.Id is the member's UserId, as built by FrageFahrzeug for the Zuweisen
                // mode.
                case Firmendialog.Zuweisen when _dialogFahrzeug is { } fahrzeugZuweisen && DialogGewaehlt is { } fahrer:
                    await _api.SpeditionFahrerZuweisenAsync(seite.Id,
                        new Fahrerzuweisung(fahrzeugZuweisen.Fahrzeug.Id, fahrzeugZuweisen.IstAnhaenger, fahrer.Id, grund));
                    Meldung = fahrzeugZuweisen.Name + " ist bei " + fahrer.Name + ".";
                    break;
                case Firmendialog.Panne when _dialogFahrzeug is { } fahrzeugPanne:
                    await _api.SpeditionPanneBehebenAsync(seite.Id,
                        new Pannenbehebung(fahrzeugPanne.Fahrzeug.Id, fahrzeugPanne.IstAnhaenger, grund));
                    Meldung = "Panne behoben.";
                    break;
                case Firmendialog.Inhaber when DialogGewaehlt is { } neu:
                    // Transferring ownership needs a second yes. A no returns with the dialog
                    // still open and no API call.
                    if (!await _oberflaeche.FrageAsync("Inhaber wechseln",
                            $"{seite.Name} geht an {neu.Name}. {seite.Inhaber} bekommt dessen bisherige Rolle. Wirklich wechseln?"))
                    {
                        return;
                    }
                    await _api.SpeditionInhaberAsync(seite.Id, new Inhaberwahl(neu.Id));
                    Meldung = neu.Name + " ist jetzt Inhaber.";
                    break;
                case Firmendialog.Rolle when _dialogMitglied is { } mitglied && DialogGewaehlt is { } rolle:
                    await _api.SpeditionRolleAsync(seite.Id, mitglied.UserId, new Adminrollenwahl(rolle.Id));
                    Meldung = mitglied.Name + " hat jetzt die Rolle " + rolle.Name + ".";
                    break;
                case Firmendialog.Entfernen when _dialogMitglied is { } raus:
                    await _api.SpeditionMitgliedEntfernenAsync(seite.Id, raus.UserId, new Speditionsgrund(grund));
                    Meldung = raus.Name + " ist entfernt.";
                    break;
                case Firmendialog.Aufloesen:
                    if (!Speditionseingriffe.AufloesenBestaetigt(seite.Name, DialogName))
                    {
                        DialogFehler = "Der Name stimmt nicht.";
                        return;
                    }
                    // Once dissolved, the company no longer exists to reload, so this branch
                    // closes the dialog itself and leaves through SchliesseSpeditionAsync instead
                    // of the shared reload below.
                    await _api.SpeditionAufloesenAsync(seite.Id, new Aufloesewunsch(DialogName!.Trim(), grund));
                    Firmendialog = Firmendialog.Keiner;
                    Meldung = seite.Name + " ist aufgelöst.";
                    await SchliesseSpeditionAsync();
                    return;
                case Firmendialog.Xp:
                    // A false result from the XP helper keeps the dialog open and skips the
                    // reload.
                    if (!await FuehreXpdialogAusAsync(seite.Id, seite.Name, grund)) return;
                    break;
                case Firmendialog.Sperren:
                    await _api.SpeditionSperrenAsync(seite.Id, grund);
                    Meldung = seite.Name + " ist gesperrt.";
                    break;
                // Reached for Keiner and for any mode whose when-guard failed. The dialog stays
                // open and nothing is reloaded or reported.
                default:
                    return;
            }
            // Shared success path for every case that breaks: close the dialog, then reload the
            // company so lists, cash and history show the change.
            Firmendialog = Firmendialog.Keiner;
            await LadeFirmaAsync(seite.Id);
        }
        catch (ApiException fehler)
        {
            // The error is shown inside the still-open dialog rather than in the page-level
            // Fehler.
            DialogFehler = fehler.Message;
        }
    }

    /// <summary>
    /// Opens the slot correction for a branch. Its four count fields start at the branch's current
    /// values as invariant-culture strings, and the fuel-station flag is copied as well.
    /// </summary>
    [RelayCommand]
    private void FrageAusbauten(Firmenniederlassung? niederlassung)
    {
        if (niederlassung is null) return;
        _dialogNiederlassung = niederlassung;
        AusbauLkw = niederlassung.Zeile.Lkwplaetze.ToString(System.Globalization.CultureInfo.InvariantCulture);
        AusbauAnhaenger = niederlassung.Zeile.Anhaengerplaetze.ToString(System.Globalization.CultureInfo.InvariantCulture);
        AusbauWerkstatt = niederlassung.Zeile.Werkstattplaetze.ToString(System.Globalization.CultureInfo.InvariantCulture);
        AusbauLager = niederlassung.Zeile.Lagerstufen.ToString(System.Globalization.CultureInfo.InvariantCulture);
        AusbauTank = niederlassung.Zeile.HatTankstelle;
        OeffneDialog(Firmendialog.Ausbauten);
    }
    
    /// <summary>
    /// Common entry for all vehicle dialogs. The plate input is pre-filled for every mode, a
    /// missing plate becomes empty, but it is only shown for Kennzeichen.
    /// </summary>
    private void FrageFahrzeug(Firmenfahrzeug? fahrzeug, Firmendialog art)
    {
        if (fahrzeug is null) return;
        _dialogFahrzeug = fahrzeug;
        DialogKennzeichen = fahrzeug.Fahrzeug.Kennzeichen ?? "";
        // Only the assign mode builds a driver list: all members, owner included, with the first
        // one preselected. An empty member list leaves DialogGewaehlt null, so execution finds no
        // matching case.
        if (art == Firmendialog.Zuweisen)
        {
            DialogAuswahl = [.. (Firmenseite?.Mitgliederliste ?? []).Select(m => new Dialogwahl(m.UserId, m.Name, ""))];
            DialogGewaehlt = DialogAuswahl.FirstOrDefault();
        }
        OeffneDialog(art);
    }

    [RelayCommand]
    private void FrageKennzeichen(Firmenfahrzeug? fahrzeug) => FrageFahrzeug(fahrzeug, Firmendialog.Kennzeichen);

    [RelayCommand]
    private void FrageWerkstattRaus(Firmenfahrzeug? fahrzeug) => FrageFahrzeug(fahrzeug, Firmendialog.Werkstatt);

    [RelayCommand]
    private void FrageZuweisungLoesen(Firmenfahrzeug? fahrzeug) => FrageFahrzeug(fahrzeug, Firmendialog.Loesen);

    [RelayCommand]
    private void FrageFahrerZuweisen(Firmenfahrzeug? fahrzeug) => FrageFahrzeug(fahrzeug, Firmendialog.Zuweisen);

    [RelayCommand]
    private void FragePanne(Firmenfahrzeug? fahrzeug) => FrageFahrzeug(fahrzeug, Firmendialog.Panne);

    [RelayCommand]
    private void FrageInhaber()
    {
        // Candidates exclude the current owner. If no other member exists, the selection is null
        // and executing the dialog sends nothing.
        DialogAuswahl = [.. (Firmenseite?.Mitgliederliste ?? []).Where(m => !m.IstInhaber).Select(m => new Dialogwahl(m.UserId, m.Name, ""))];
        DialogGewaehlt = DialogAuswahl.FirstOrDefault();
        OeffneDialog(Firmendialog.Inhaber);
    }

    [RelayCommand]
    private void FrageFirmenrolle(Firmenmitglied? mitglied)
    {
        if (mitglied is null) return;
        _dialogMitglied = mitglied;
        // The owner role is left out, since ownership only changes through the Inhaber dialog. The
        // member's current role is preselected, falling back to the first entry.
        DialogAuswahl = [.. (Firmenseite?.Rollen ?? []).Where(r => !r.IstInhaberrolle).Select(r => new Dialogwahl(r.Id, r.Name, ""))];
        DialogGewaehlt = DialogAuswahl.FirstOrDefault(wahl => wahl.Id == mitglied.Mitglied.RolleId)
            ?? DialogAuswahl.FirstOrDefault();
        OeffneDialog(Firmendialog.Rolle);
    }

    [RelayCommand]
    private void FrageMitgliedEntfernen(Firmenmitglied? mitglied)
    {
        if (mitglied is null) return;
        _dialogMitglied = mitglied;
        OeffneDialog(Firmendialog.Entfernen);
    }

    [RelayCommand]
    private void FrageAufloesen() => OeffneDialog(Firmendialog.Aufloesen);

    [RelayCommand]
    private void FrageSpeditionSperre() => OeffneDialog(Firmendialog.Sperren);

    /// <summary>
    /// Unlocking needs no dialog and requires DarfSpeditionenEingreifen. Errors go to the
    /// page-level Fehler because no dialog is open.
    /// </summary>
    [RelayCommand]
    private async Task SpeditionEntsperrenAsync()
    {
        if (Firmenseite is not { } seite || !DarfSpeditionenEingreifen) return;
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.SpeditionEntsperrenAsync(seite.Id);
            Meldung = seite.Name + " ist entsperrt.";
            await LadeFirmaAsync(seite.Id);
        }
        catch (ApiException fehler)
        {
            Fehler = fehler.Message;
        }
    }

    [RelayCommand]
    private void FrageTeambuchung() => OeffneDialog(Firmendialog.Teambuchung);

    [RelayCommand]
    private void FrageZurueckbuchen(Kassenbuchungskarte? buchung)
    {
        if (buchung is null) return;
        _dialogBuchung = buchung;
        OeffneDialog(Firmendialog.Zurueckbuchen);
    }

    /// <summary>
    /// The allowed companies come from the server first, and the dialog only opens if that request
    /// succeeds. The entry whose name equals the branch's current company is preselected, else the
    /// first.
    /// </summary>
    [RelayCommand]
    private async Task FrageFirmaAsync(Firmenniederlassung? niederlassung)
    {
        if (niederlassung is null || Firmenseite is not { } seite) return;
        Fehler = "";
        try
        {
            var firmen = await _api.AdminNiederlassungsfirmenAsync(seite.Id, niederlassung.Zeile.Id);
            _dialogNiederlassung = niederlassung;
            var wahlen = new List<Dialogwahl>();
            wahlen.AddRange(firmen.Select(firma => new Dialogwahl(0, firma.Name, firma.Kennung)));
            DialogAuswahl = wahlen;
            DialogGewaehlt = DialogAuswahl.FirstOrDefault(wahl => wahl.Name == niederlassung.Zeile.Firma)
                ?? DialogAuswahl.FirstOrDefault();
            OeffneDialog(Firmendialog.Firma);
        }
        catch (ApiException fehler)
        {
            Fehler = fehler.Message;
        }
    }

    /// <summary>
    /// Separates the loaded-but-unavailable case from the not-yet-loaded state, where XpGeladen is
    /// still false.
    /// </summary>
    public bool XpZuRaus => XpGeladen && !XpVerfuegbar;

    public ObservableCollection<Xpzeile> XpEintraege { get; } = [];

    public ObservableCollection<Xpsperrzeile> XpFreischaltungen { get; } = [];

    /// <summary>
    /// Resets both flags and empties both lists in place. The collections themselves are read-only
    /// properties, so bindings keep the same instances.
    /// </summary>
    private void LeereXp()
    {
        XpGeladen = false;
        XpVerfuegbar = false;
        XpEintraege.Clear();
        XpFreischaltungen.Clear();
    }

    /// <summary>
    /// XP data is cleared before the request, so a failed or pending load never shows another
    /// company's entries. A failure only sets Fehler and leaves the lists empty.
    /// </summary>
    private async Task LadeXpAsync()
    {
        if (Firmenseite is not { } seite) return;
        LeereXp();
        try
        {
            var stand = await _api.SpeditionXpAsync(seite.Id);
            UebernimmXp(stand);
        }
        catch (ApiException fehler)
        {
            Fehler = fehler.Message;
        }
    }
}
