/*
 * Runs the user side of an admin panel. A search fills a list of user rows, and picking a row
 * loads that user's profile into Steckbrief together with finance lines and, when allowed, the
 * roles that can be requested. Buttons on the profile open one of several dialogs through
 * BenutzerDialog, toggle a setting directly, or switch the panel section. Eingriffziel holds the
 * user a dialog acts on. Most actions clear Fehler and Meldung first, call the server, and after
 * success reload the profile through HoleSteckbriefAsync so the view matches the server. Any
 * ApiException ends as text in Fehler.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Services;

namespace MibeNix.ViewModels;

/// <summary>
/// Das Adminpanel: Meldungen, Benutzersuche, Steckbrief mit seinen Eingriffen und Tickets.
/// </summary>
public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>
    /// Marks the whole open event group as fixed. The message counts the group, so Anzahl 3 gives
    /// "3 gleiche Meldungen sind erledigt." The detail is then closed, and the event list and inbox
    /// are reloaded so the fixed group disappears from both.
    /// </summary>
    [RelayCommand]
    private async Task MeldeEreignisGefixtAsync()
    {
        // With no event detail open there is nothing to mark, and the command does nothing.
        if (Ereignisdetail is not { } detail) { return; }
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.AdminEreignisGefixtAsync(Wunsch(detail.Gruppe));
            Meldung = detail.Gruppe.Anzahl == 1
                ? "Die Meldung ist erledigt."
                : $"{detail.Gruppe.Anzahl} gleiche Meldungen sind erledigt.";
            Ereignisdetail = null;
            await LadeEreignisseAsync();
            await HoleEingangAsync();
        }
        catch (ApiException e) { Fehler = e.Message; }
    }

    /// <summary>
    /// Jumps from an event to one person involved: it closes the event detail, switches to the user
    /// section and loads that person's profile there.
    /// </summary>
    [RelayCommand]
    private async Task ZeigeEreignisfahrerAsync(Ereignisperson? person)
    {
        if (person is null) { return; }
        Ereignisdetail = null;
        Bereich = Adminbereich.Benutzer;
        await HoleSteckbriefAsync(person.UserId);
    }

    /// <summary>
    /// Uses the first person of the open event. With no detail or an empty list, null is passed and
    /// the called command returns without changing anything.
    /// </summary>
    [RelayCommand]
    private Task ZeigeErstenEreignisfahrerAsync() => ZeigeEreignisfahrerAsync(Ereignisdetail?.Leute.FirstOrDefault());

    /// <summary>Die Treffer stehen da, solange kein Steckbrief offen ist oder jemand sie aufklappt.</summary>
    public bool ZeigeTreffer => TrefferOffen || Steckbrief is null;
    /// <summary>
    /// Sets TrefferOffen, which makes ZeigeTreffer true even while a profile is open.
    /// </summary>
    [RelayCommand]
    private void ZeigeTrefferliste() => TrefferOffen = true;

    /// <summary>Tippt der Mensch, zählt der letzte Buchstabe.</summary>
    private async Task SucheGleichAsync()
    {
        // Debounce for typing. Each keystroke cancels the wait of the previous keystroke, so only
        // the last one in a burst reaches the search.
        _suchwarte?.Cancel();
        // The new source is kept in the field so the next keystroke can cancel this wait. The
        // local copy keeps the token of this call even after the field is replaced.
        var warte = _suchwarte = new CancellationTokenSource();
        try
        {
            await Task.Delay(Suchpause, warte.Token);
        }
        catch (TaskCanceledException)
        {
            // Ein neuerer Buchstabe hat die Pause zerrissen; dessen Suche holt.
            return;
        }
        // Reached only when Suchpause elapsed without a newer keystroke.
        await LadeBenutzerAsync();
    }
    /// <summary>
    /// Filled by HoleSteckbriefAsync, and only when DarfRollenwechsel holds for the loaded profile.
    /// Otherwise it stays empty.
    /// </summary>
    public ObservableCollection<Rollenwahl> Rollenauswahl { get; } = [];

    /// <summary>
    /// Darf der Mensch überhaupt eine Rolle anfragen? Stimmt die Rangliste, fragt er
    /// selbst, mit einem Grund, und die Geschäftsführung antwortet.
    /// </summary>
    public bool DarfRollenwechsel => Steckbrief is { SpeditionId: not null }
        && Rollenwechselregeln.DarfAnfragen(Rolle);

    /// <summary>
    /// Checks first that a role is chosen, then that the reason is acceptable. Only then does it
    /// send the request with the trimmed reason, close the dialog and reload the profile. The
    /// message says the new role applies only after the management accepts.
    /// </summary>
    [RelayCommand]
    private async Task FrageRollenwechselAnAsync()
    {
        if (Steckbrief is not { } brief) { return; }
        Fehler = "";
        Meldung = "";
        if (GewaehlteRolle is not { } rolle)
        {
            Fehler = "Wähle zuerst die neue Rolle aus.";
            return;
        }
        // Each failed check sets its own error and stops before any server call.
        if (!Rollenwechselregeln.GrundTaugt(Rollenwechselgrund))
        {
            Fehler = "Schreibe kurz, warum. Drei bis dreihundert Zeichen.";
            return;
        }
        try
        {
            await _api.AdminRollenwechselAsync(brief.Id, new Rollenwechselwunsch(rolle.Id, Rollenwechselgrund.Trim()));
            Meldung = "Die Anfrage liegt bei der Geschäftsführung von " + brief.Spedition
                    + ". Erst wenn sie annimmt, gilt die neue Rolle.";
            BenutzerDialog = Benutzerdialog.Keiner;
            await HoleSteckbriefAsync(brief.Id);
        }
        catch (ApiException e) { Fehler = e.Message; }
    }

    [RelayCommand]
    private void SchalteRechte() => RechteOffen = !RechteOffen;

    /// <summary>
    /// Both fields are checked after trimming: the title needs 3 to 140 characters and the text 3
    /// to 4000. A title of "  Hi " trims to length 2 and is rejected without a server call.
    /// </summary>
    [RelayCommand]
    private async Task SendeNachrichtAsync()
    {
        if (Steckbrief is not { } brief) { return; }
        Fehler = "";
        Meldung = "";
        bool taugtNicht = NachrichtTitel.Trim().Length is < 3 or > 140
            || NachrichtText.Trim().Length is < 3 or > 4000;
        if (taugtNicht)
        {
            Fehler = "Titel und Text brauchen jeweils mindestens drei Zeichen.";
            return;
        }
        try
        {
            await _api.AdminNachrichtAsync(brief.Id, new Nachrichtenwunsch(NachrichtTitel.Trim(), NachrichtText.Trim()));
            // The fields are cleared only after a successful send, so a failed send keeps the
            // typed text for another try.
            NachrichtTitel = "";
            NachrichtText = "";
            Meldung = "Die Nachricht liegt im Postfach von " + brief.Name + ".";
            BenutzerDialog = Benutzerdialog.Keiner;
        }
        catch (ApiException e) { Fehler = e.Message; }
    }
    public ObservableCollection<Benutzerzeile> Benutzerliste { get; } = [];
    public bool ZeigeSteckbrief => Steckbrief is not null;
    /// <summary>
    /// Counts the bookings actually loaded, which is at most 50, so a long history shows "Letzte 50
    /// Buchungen ▾".
    /// </summary>
    public string Buchungsknopftext => $"Letzte {Finanzbuchungen.Count} Buchungen ▾";

    /// <summary>Klappt die letzten Buchungen auf, oder zu.</summary>
    [RelayCommand]
    private void SchalteBuchungen() => BuchungenOffen = !BuchungenOffen;
    /// <summary>
    /// Loads the finance lines for one user. Everything is reset first so figures of the previously
    /// shown user never stay visible while loading or after a failure.
    /// </summary>
    private async Task HoleFinanzenAsync(int id)
    {
        Finanzzeilen = [];
        Finanzbuchungen = [];
        BuchungenOffen = false;
        try
        {
            Kontoauszug auszug = await _api.AdminBenutzerFinanzenAsync(id);
            Finanzzeilen = Kontoauszugzeilen.Ueberblick(auszug);
            // Keeps only the first 50 bookings in the order the server sent them, each turned into
            // one text line.
            List<string> zeilen = [.. auszug.Buchungen.Take(50).Select(Kontoauszugzeilen.Buchungszeile)];
            Finanzbuchungen = zeilen;
        }
        catch (ApiException f)
        {
            // A failure becomes a single line in the finance overview instead of an error in
            // Fehler, so the profile itself still shows.
            Finanzzeilen = ["Finanzen konnten nicht geladen werden: " + f.Message];
        }
    }
    /// <summary>
    /// Needs a loaded profile. Benutzerregeln then decides from the viewer's own Rolle and the
    /// target's Systemrolle.
    /// </summary>
    public bool DarfSperren => Steckbrief is { } brief
        && Benutzerregeln.DarfSperren(Rolle, brief.Systemrolle);
    public string Sperrknopftext => Steckbrief is { Gesperrt: true } ? "Entsperren" : "Sperren";

    /// <summary>
    /// Replaces the hit list with the server's result for Suche.
    /// </summary>
    [RelayCommand]
    private async Task LadeBenutzerAsync()
    {
        Fehler = "";
        try
        {
            Benutzerzeile[] treffer = await _api.AdminBenutzerAsync(Suche);
            // The list is cleared only after the call returned, so a failed search keeps the
            // previous hits.
            Benutzerliste.Clear();
            foreach (Benutzerzeile zeile in treffer) { Benutzerliste.Add(zeile); }
            // Sieht das Suchwort wie ein Auth-Code aus, öffnet genau ein Treffer gleich seinen Steckbrief.
            if (Authcoderegeln.SiehtAusWie(Suche))
                if (Benutzerliste.Count == 1)
                    await HoleSteckbriefAsync(Benutzerliste[0].Id);
                else
                    Fehler = "Zu diesem Auth-Code passt niemand. "
                           + "Ein Code gilt 30 Minuten.";
        }
        catch (ApiException e) { Fehler = e.Message; }
    }

    /// <summary>
    /// A null row is ignored.
    /// </summary>
    [RelayCommand]
    private async Task OeffneBenutzerAsync(Benutzerzeile? zeile)
    {
        if (zeile is null) { return; }
        await HoleSteckbriefAsync(zeile.Id);
    }

    /// <summary>Schließt den Steckbrief; die Trefferliste steht wieder da.</summary>
    [RelayCommand]
    private void SchliesseSteckbrief() => Steckbrief = null;

    /// <summary>
    /// Central loader for a profile. It sets Steckbrief, collapses the hit list, loads finances and
    /// resets the lock reason, rights panel and role inputs so nothing from the previous user
    /// carries over. Finance errors are handled inside HoleFinanzenAsync and do not end this load.
    /// </summary>
    private async Task HoleSteckbriefAsync(int id)
    {
        Fehler = "";
        try
        {
            Benutzersteckbrief brief = await _api.AdminSteckbriefAsync(id);
            Steckbrief = brief;
            TrefferOffen = false;
            await HoleFinanzenAsync(id);
            Sperrgrundtext = "";
            RechteOffen = false;
            Rollenwechselgrund = "";
            GewaehlteRolle = null;
            // Cleared before the check so a profile without permission shows no stale roles from
            // the last user.
            Rollenauswahl.Clear();
            // DarfRollenwechsel reads the Steckbrief assigned above, so the check uses the new
            // user's SpeditionId.
            if (DarfRollenwechsel)
                foreach (Rollenwahl rolle in await _api.AdminRollenAsync(id)) { Rollenauswahl.Add(rolle); }
        }
        catch (ApiException f) { Fehler = f.Message; }
    }

    /// <summary>
    /// One command serves both directions. The open dialog decides it: the Sperren dialog locks and
    /// any other dialog unlocks. The reason is checked in both cases.
    /// </summary>
    [RelayCommand]
    private async Task SchalteSperreAsync()
    {
        if (Eingriffziel is not { } ziel) { return; }
        Fehler = "";
        Meldung = "";
        if (!Benutzerregeln.GrundTaugt(Sperrgrundtext))
        {
            Fehler = "Schreibe kurz, warum. Drei bis dreihundert Zeichen.";
            return;
        }
        bool sperren = BenutzerDialog == Benutzerdialog.Sperren;
        try
        {
            // Only a lock sends an end time, computed by the chosen Sperrdauer from the current
            // UTC time. An unlock sends null.
            await _api.AdminSperreAsync(ziel.UserId,
                new Sperrwunsch(sperren, Sperrgrundtext.Trim(), sperren ? Sperrdauer.Bis(DateTime.UtcNow) : null));
            BenutzerDialog = Benutzerdialog.Keiner;
            // Reloads whatever shows this user before the success message is set.
            await LadeNachEingriffAsync(ziel.UserId);
            Meldung = sperren
                ? $"{ziel.Name} ist gesperrt."
                : $"{ziel.Name} ist wieder offen.";
        }
        catch (ApiException e)
        {
            // Two known server codes get their own German text. Any other code shows the server's
            // message.
            string t = e.Code switch
            {
                "nicht_sich_selbst" => "Dich selbst kannst du nicht sperren.",
                "grund_fehlt" => "Der Grund taugt nicht. Drei bis dreihundert Zeichen.",
                _ => e.Message,
            };
            Fehler = t;
        }
    }
    /// <summary>Ob der Mensch ein zweites Fenster öffnen darf.</summary>
    public bool ZweitfensterAn => Steckbrief is { Zweitfenster: true };
    public string Zweitfenstertext => ZweitfensterAn ? "Zweites Fenster abschalten" : "Zweites Fenster freischalten";
    /// <summary>
    /// Flips the value the loaded profile currently has, then reloads the profile so the button
    /// text follows the server state.
    /// </summary>
    [RelayCommand]
    private async Task SchalteZweitfensterAsync()
    {
        if (Steckbrief is not { } brief) { return; }
        Fehler = "";
        Meldung = "";
        bool an = !brief.Zweitfenster;
        try
        {
            await _api.AdminZweitfensterAsync(brief.Id, an);
            await HoleSteckbriefAsync(brief.Id);
            Meldung = an
                ? "Zweites Fenster ist freigeschaltet."
                : "Zweites Fenster ist abgeschaltet.";
        }
        catch (ApiException e) { Fehler = e.Message; }
    }
    /// <summary>
    /// All these flags compare the same BenutzerDialog value, so at most one dialog shows at a
    /// time, and Keiner shows none.
    /// </summary>
    public bool ZeigeNachrichtDialog => BenutzerDialog == Benutzerdialog.Nachricht;
    public bool ZeigeUmbenennenDialog => BenutzerDialog == Benutzerdialog.Umbenennen;
    public bool ZeigeSperrDialog => BenutzerDialog == Benutzerdialog.Sperren;
    public bool ZeigeEntsperrDialog => BenutzerDialog == Benutzerdialog.Entsperren;
    public bool ZeigeFinanzDialog => BenutzerDialog == Benutzerdialog.Finanzen;
    public bool ZeigeVerwarnDialog => BenutzerDialog == Benutzerdialog.Verwarnen;
    public bool ZeigeRollenDialog => BenutzerDialog == Benutzerdialog.Rollenwechsel;
    /// <summary>
    /// With no Eingriffziel the null name concatenates as empty, leaving just "Nachricht an ".
    /// </summary>
    public string NachrichtDialogtitel => "Nachricht an " + Eingriffziel?.Name;
    public string SperrDialogtitel => Eingriffziel?.Name + " sperren";
    public string EntsperrDialogtitel => Eingriffziel?.Name + " entsperren?";

    /// <summary>Ohne Grund steht nur der Hinweis da; mit Grund nennt er ihn.</summary>
    public string EntsperrSatz => Steckbrief?.SperrGrund is { Length: > 0 } grund
        ? "Gesperrt wegen: " + grund + ". Danach kann sich die Person sofort wieder anmelden."
        : "Danach kann sich die Person sofort wieder anmelden.";
    /// <summary>
    /// The warning count is added only when the loaded Akte belongs to the same user as the dialog
    /// target. An Akte of another user is never used for the hint.
    /// </summary>
    public string VerwarnDialogtitel => Eingriffziel is { } ziel
        && Akte is { } akteNachHolen && akteNachHolen.Brief.Id == ziel.UserId
        ? ziel.Name + " verwarnen (" + Verwarnungsregeln.Dialoghinweis(akteNachHolen.AktiveVerwarnungen) + ")"
        : Eingriffziel?.Name + " verwarnen";
    public string FinanzDialogtitel => "Finanzauszug " + Steckbrief?.Name;
    public IReadOnlyList<Sperrdauer> Sperrdauerliste => Sperrdauern.Alle;
    public IReadOnlyList<Verwarnungsvorlage> Verwarnvorlagen => Verwarnungsregeln.Vorlagen;
    /// <summary>
    /// A null template is ignored. Otherwise the template overwrites whatever warning text was
    /// typed.
    /// </summary>
    [RelayCommand]
    private void SetzeVerwarnvorlage(Verwarnungsvorlage? vorlage)
    {
        if (vorlage is not null) { Verwarntext = vorlage.Text; }
    }
    [RelayCommand]
    private void SchliesseBenutzerDialog() => BenutzerDialog = Benutzerdialog.Keiner;

    /// <summary>Ein Schritt aus der Akte führt den Eingriff seines Knopfs aus.</summary>
    [RelayCommand]
    private Task BenutzerSchrittAsync(Aktenschrittknopf? schritt) =>
        schritt is null ? Task.CompletedTask : FuehreEingriffAusAsync(schritt.Knopf, schritt.Schritt);

    /// <summary>Ein Eingriffsknopf ohne Schritt.</summary>
    [RelayCommand]
    private Task BenutzerEingriffAsync(Benutzereingriffknopf? knopf) =>
        knopf is null ? Task.CompletedTask : FuehreEingriffAusAsync(knopf);

    /// <summary>
    /// Knopf und Schritt aus dem Steckbrief. Die meisten Eingriffe öffnen ihren Dialog,
    /// das zweite Fenster schaltet sofort, Tickets, Logs und Firmensteckbrief wechseln den Bereich.
    /// </summary>
    private async Task FuehreEingriffAusAsync(Benutzereingriffknopf knopf, Aktenschritt? schritt = null)
    {
        // Does nothing without a loaded profile or when the button is not allowed.
        if (Steckbrief is not { } brief || !knopf.Darf) { return; }
        Fehler = "";
        Meldung = "";
        // Ein Eingriff aus dem Steckbrief hängt an keiner Fahrt.
        Eingriffziel = new Eingriffziel(brief.Id, brief.Name, null);
        switch (knopf.Eingriff)
        {
            case Benutzereingriff.Benachrichtigen:
                // A step from the record can prefill title and text. A plain button starts with
                // empty fields.
                NachrichtTitel = schritt?.Nachrichttitel ?? "";
                NachrichtText = schritt?.Nachrichttext ?? "";
                BenutzerDialog = Benutzerdialog.Nachricht;
                break;
            case Benutzereingriff.Umbenennen:
                NeuerName = brief.Name;
                Namensgrund = "";
                BenutzerDialog = Benutzerdialog.Umbenennen;
                break;
            case Benutzereingriff.Zweitfenster:
                // Acts at once, without a dialog.
                await SchalteZweitfensterAsync();
                break;
            case Benutzereingriff.Sperren:
                Sperrgrundtext = "";
                Sperrdauer = Sperrdauern.Vorgabe;
                // EntsperrSatz is computed from Steckbrief, so a change is raised by hand before
                // the dialog shows. For a user who is already locked, the same button opens the
                // unlock dialog.
                OnPropertyChanged(nameof(EntsperrSatz));
                BenutzerDialog = brief.Gesperrt ? Benutzerdialog.Entsperren : Benutzerdialog.Sperren;
                break;
            case Benutzereingriff.Finanzen:
                // Raised by hand because the title depends on Steckbrief's name.
                OnPropertyChanged(nameof(FinanzDialogtitel));
                BenutzerDialog = Benutzerdialog.Finanzen;
                break;
            case Benutzereingriff.Verwarnen:
                // Prefills the first template, so Verwarnungsregeln.Vorlagen must not be empty
                // here.
                Verwarntext = Verwarnungsregeln.Vorlagen[0].Text;
                BenutzerDialog = Benutzerdialog.Verwarnen;
                break;
            case Benutzereingriff.Rollenwechsel:
                Rollenwechselgrund = "";
                GewaehlteRolle = null;
                BenutzerDialog = Benutzerdialog.Rollenwechsel;
                break;
            case Benutzereingriff.Fallanzeigen:
                // Opens only the first open ticket. With none, nothing happens.
                if (brief.OffeneTickets.Count > 0)
                    await OeffneBenutzerticketAsync(brief.OffeneTickets[0].Id);
                break;
            case Benutzereingriff.Firmensteckbrief:
                Bereich = Adminbereich.Suche;
                break;
            case Benutzereingriff.LogsOeffnen:
                Bereich = Adminbereich.Fehlerberichte;
                break;
        }
    }

    /// <summary>Öffnet das offene Ticket des Menschen im Ticketbereich.</summary>
    private async Task OeffneBenutzerticketAsync(int id)
    {
        // The section switches before loading, so on a failed load the ticket section shows with
        // the error.
        Bereich = Adminbereich.Tickets;
        try
        {
            Ticket ticket = await _api.AdminTicketAsync(id);
            OffenesTicket = ticket;
            Antworttext = "";
        }
        catch (ApiException e) { Fehler = e.Message; }
    }

    /// <summary>
    /// Refreshes the suspicious list only while the System section is shown, and reloads the
    /// profile only if the affected user's profile is the one open.
    /// </summary>
    private async Task LadeNachEingriffAsync(int userId)
    {
        if (Bereich == Adminbereich.System)
            await LadeAuffaelligAsync();
        if (Steckbrief?.Id == userId)
            await HoleSteckbriefAsync(userId);
    }
    /// <summary>
    /// Checks the name first (3 to 32 characters per the error text), then the reason, and stops at
    /// the first failure. After success the message names the old and the new trimmed name.
    /// </summary>
    [RelayCommand]
    private async Task BenenneUmAsync()
    {
        if (Eingriffziel is not { } ziel) { return; }
        Fehler = "";
        Meldung = "";
        if (!Benutzerregeln.NameTaugt(NeuerName))
        {
            Fehler = "Der Name braucht 3 bis 32 Zeichen.";
            return;
        }
        if (!Benutzerregeln.GrundTaugt(Namensgrund))
        {
            Fehler = "Schreibe kurz, warum. Drei bis dreihundert Zeichen.";
            return;
        }
        try
        {
            await _api.AdminUmbenennenAsync(ziel.UserId, new Namensaenderung(NeuerName.Trim(), Namensgrund.Trim()));
            BenutzerDialog = Benutzerdialog.Keiner;
            Meldung = $"{ziel.Name} heißt jetzt {NeuerName.Trim()}.";
            await LadeNachEingriffAsync(ziel.UserId);
            // The search list is reloaded too, so the row of the renamed user shows the new name.
            await LadeBenutzerAsync();
        }
        catch (ApiException e)
        {
            // Server codes for a bad name or reason get their own text. Any other code shows the
            // server's message.
            string t = e.Code switch
            {
                "name_taugt_nicht" => "Der Name taugt nicht.",
                "grund_fehlt" => "Der Grund taugt nicht. Drei bis dreihundert Zeichen.",
                _ => e.Message,
            };
            Fehler = t;
        }
    }
    [RelayCommand]
    private async Task SendeVerwarnungAsync()
    {
        if (Eingriffziel is not { } ziel) { return; }
        Fehler = "";
        Meldung = "";
        if (!Verwarnungsregeln.TextTaugt(Verwarntext))
        {
            Fehler = "Bitte einen Text schreiben, 10 "
                   + "bis 1000 Zeichen.";
            return;
        }
        try
        {
            // The trip id comes from the target and is null when the dialog was opened from the
            // profile.
            await _api.AdminVerwarnenAsync(ziel.UserId, new Verwarnungswunsch(Verwarntext.Trim(), ziel.FahrtId));
            BenutzerDialog = Benutzerdialog.Keiner;
            Meldung = $"Verwarnung an {ziel.Name} geschickt.";
            await LadeNachEingriffAsync(ziel.UserId);
        }
        catch (ApiException e) { Fehler = e.Message; }
    }
    [RelayCommand]
    private async Task SpeichereTeamnotizAsync()
    {
        if (Steckbrief is not { } brief) { return; }
        Fehler = "";
        Meldung = "";
        if (!Teamnotizregeln.TextTaugt(Teamnotiztext))
        {
            Fehler = "Bitte eine Notiz schreiben, 3 "
                   + "bis 500 Zeichen.";
            return;
        }
        try
        {
            await _api.AdminTeamnotizAsync(brief.Id, new Teamnotizwunsch(Teamnotiztext.Trim()));
            // The note text is cleared only after a successful save, then the profile reloads to
            // show the note.
            Teamnotiztext = "";
            Meldung = "Notiz gespeichert.";
            await HoleSteckbriefAsync(brief.Id);
        }
        catch (ApiException e) { Fehler = e.Message; }
    }
    public ObservableCollection<Ticketspaltenblock> Ticketspalten { get; } = [];
    public ObservableCollection<Ticketfilterchip> Ticketfilterliste { get; } = [];
    [RelayCommand]
    private void WaehleTicketfilter(Ticketfilter filter) => Ticketfilter = filter;
    public bool ZeigeTicket => OffenesTicket is not null;
    /// <summary>
    /// Replies are allowed only while the open ticket is still open.
    /// </summary>
    public bool DarfAntworten => OffenesTicket is { IstOffen: true };
    public ObservableCollection<Ticketzeile> Verlauf { get; } = [];

    /// <summary>Kopiert die Abschrift des offenen Tickets in die Zwischenablage.</summary>
    [RelayCommand]
    private async Task KopiereTicketAsync()
    {
        if (OffenesTicket is not { } ticket) { return; }
        await _oberflaeche.KopiereAsync(ticket.Abschrift);
        Meldung = "Ticket in die Zwischenablage kopiert.";
    }

    /// <summary>Baut den Verlauf, solange dasselbe Ticket noch offen ist.</summary>
    private async Task BaueVerlaufAsync(Ticket ticket)
    {
        // Built before the check because building awaits the server. If another ticket was opened
        // meanwhile, the result is dropped so it cannot overwrite that ticket's history.
        var zeilen = await Ticketzeile.BaueAsync(_api, ticket, teamSitztRechts: true);
        if (OffenesTicket?.Id != ticket.Id) { return; }
        Verlauf.Clear();
        foreach (Ticketzeile zeile in zeilen) { Verlauf.Add(zeile); }
    }
    [RelayCommand]
    private async Task LadeTicketsAsync()
    {
        Fehler = "";
        try
        {
            Ticket[] tickets = await _api.AdminTicketsAsync(false);
            // The fetched tickets are kept in _alleTickets before FuelleTickets runs. A failed
            // call leaves the previous copy in place.
            _alleTickets = [.. tickets];
            FuelleTickets();
        }
        catch (ApiException e) { Fehler = e.Message; }
    }
}
