/*
 * Profile settings page logic that connects bound UI properties and commands to a settings store
 * (_einstellungen), the host connection (_anschluss), the API client (_api), dialog and clipboard
 * helpers (_oberflaeche) and the session (_sitzung). Most setters follow the same order: drop
 * unchanged values, write to the settings, raise change events for the property and its derived
 * texts, then post a status message and sometimes play a preview. Commands clear Fehler first and
 * turn ApiException codes into messages. The counters _lautstaerkeprobe and _firmenlauf let late
 * async results recognise that they are outdated and drop them. Sending a ticket reloads the list
 * and opens the newest ticket, and any change of game folder starts a new telemetry check.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Ansage;
using MibeNix.Contracts;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Overlay;
using MibeNix.Services;
using MibeNix.ViewModels;

namespace MibeNix.Profil;

/// <summary>
/// Die Profilseite: Tickets, Namensantrag, Firma, Overlay, Ansagen, Anti-AFK,
/// Darstellung, Hintergrund, Spielordner und Beta-Kanal.
/// </summary>
public sealed partial class ProfilViewModel : ObservableObject, ISeitenabschied, IProfilseite
{
    /// <summary>Wie viele Tickets noch offen sind.</summary>
    public int OffeneTickets => Tickets.Count(t => t.IstOffen);

    /// <summary>Mehr als drei offene Tickets gibt es nicht.</summary>
    public bool KannTicketAufmachen => OffeneTickets < Ticketregeln.HoechsteOffene;

    /// <summary>
    /// Ticketgrenze, Ticketzahl and the two properties above are computed from Tickets and raise no
    /// change events of their own, so MeldeTicketzahlen must run after every change to the list.
    /// </summary>
    public string Ticketgrenze => Ticketregeln.Grenzsatz(OffeneTickets);

    public string Ticketzahl => Uebersetzung.Text("{0} offen", OffeneTickets);

    /// <summary>
    /// Raises change events for all four count-based properties together, so the count text, the
    /// limit sentence and whether the create button is enabled stay in step.
    /// </summary>
    private void MeldeTicketzahlen()
    {
        OnPropertyChanged(nameof(OffeneTickets));
        OnPropertyChanged(nameof(KannTicketAufmachen));
        OnPropertyChanged(nameof(Ticketgrenze));
        OnPropertyChanged(nameof(Ticketzahl));
    }

    /// <summary>Lädt die Tickets neu.</summary>
    [RelayCommand]
    private async Task LadeTicketsAsync()
    {
        // Cleared before the request, so a successful reload leaves no old error on screen.
        Fehler = "";
        try
        {
            // The fetch comes before Clear. If the call throws, the old list stays visible and
            // only Fehler changes.
            var liste = await _api.TicketsAsync();
            // The existing collection is emptied and refilled in place, not replaced, so bindings
            // to Tickets stay attached to the same instance.
            Tickets.Clear();
            foreach (var ticket in liste) Tickets.Add(ticket);
            MeldeTicketzahlen();
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>Klappt ein Ticket auf und liest es einmal neu.</summary>
    [RelayCommand]
    private async Task OeffneTicketAsync(Ticket? welches)
    {
        // A null parameter, for example from a click with no ticket selected, returns before
        // Fehler is touched.
        if (welches == null) return;
        Fehler = "";
        // The ticket is fetched again by Id, so the detail view shows server data rather than the
        // list entry. If the call fails, the previous OffenesTicket stays.
        try { OffenesTicket = await _api.TicketAsync(welches.Id); }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>
    /// Setting OffenesTicket to null closes the detail view, and KopiereAbschrift does nothing from
    /// then on.
    /// </summary>
    [RelayCommand]
    private void SchliesseTicketansicht() => OffenesTicket = null;

    /// <summary>Kopiert die Abschrift des offenen Tickets in die Zwischenablage.</summary>
    [RelayCommand]
    private void KopiereAbschrift()
    {
        // Copied into a local so that the null check and the copy use the same instance.
        var ticket = OffenesTicket;
        if (ticket == null) return;
        _oberflaeche.Kopiere(ticket.Abschrift);
        Melde(Uebersetzung.Text("Abschrift in die Zwischenablage kopiert."));
    }

    /// <summary>
    /// Runs in this order: local text check, create on the server, clear the input, reload the
    /// list, open the newest ticket. Tickettext is cleared only once the create call has succeeded.
    /// </summary>
    [RelayCommand]
    private async Task SchickeTicketAsync()
    {
        Fehler = "";
        // The length rule is checked locally before any request. On failure Tickettext keeps what
        // was typed.
        if (!Ticketregeln.TextTaugt(Tickettext))
        {
            Fehler = Uebersetzung.Text("Beschreibe kurz, worum es geht. Mindestens fünf Zeichen.");
            return;
        }
        try
        {
            // The text is trimmed before it is sent, so surrounding spaces are not stored.
            await _api.TicketAnlegenAsync(new Ticketwunsch("", Tickettext.Trim()));
            Tickettext = "";
            Melde(Uebersetzung.Text("Ticket ist offen. Die Antwort steht hier und in deinem Postfach."));
            // LadeTicketsAsync catches its own ApiException. If the reload fails, the newest
            // ticket is picked from the list as it stood before.
            await LadeTicketsAsync();
            // Das neueste Ticket gleich aufklappen.
            var neuestes = Tickets.MaxBy(t => t.Id);
            // The newest ticket is the one with the highest Id. For Ids 4, 9 and 7, ticket 9
            // opens. On an empty list MaxBy returns null and nothing opens.
            if (neuestes != null) await OeffneTicketAsync(neuestes);
        }
        catch (ApiException ex) when (ex.Code == "zu_viele_offene")
        {
            Fehler = Uebersetzung.Text("Du hast schon drei offene Tickets. Warte bitte, bis eines beantwortet ist.");
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>Wo das Overlay erscheint, als Wort.</summary>
    public IReadOnlyList<string> Einblendplaetze => MibeNix.Overlay.Einblendplaetze.Namen;

    /// <summary>
    /// The stored value is a number. The getter maps it through AusNummer to an index into Namen,
    /// and the setter maps the chosen name back through Nummer.
    /// </summary>
    public string Einblendplatz
    {
        // AusNummer's result is cast to int and used directly as the list index, so it must stay
        // within the bounds of Namen.
        get => MibeNix.Overlay.Einblendplaetze.Namen[(int)MibeNix.Overlay.Einblendplaetze.AusNummer(_einstellungen.Einblendplatznummer)];
        set
        {
            var nummer = MibeNix.Overlay.Einblendplaetze.Nummer(value);
            // The equality check stops repeated binding writes from saving, notifying and showing
            // the sample again.
            if (nummer == _einstellungen.Einblendplatznummer) return;
            _einstellungen.Einblendplatznummer = nummer;
            OnPropertyChanged();
            // Number 0 turns the overlay off and hides it. Any other number posts the place name
            // in lower case and then shows a sample at the new position.
            if (nummer == 0) { _anschluss.VerbirgOverlay(); Melde(Uebersetzung.Text("Das Overlay im Spiel ist aus.")); }
            else { Melde(Uebersetzung.Text("Das Overlay erscheint {0}.", value.ToLowerInvariant())); _anschluss.ZeigeOverlayprobe(); }
        }
    }

    /// <summary>Welche Bildschirme du hast.</summary>
    public IReadOnlyList<string> Bildschirmauswahl => _anschluss.Bildschirmauswahl();

    /// <summary>Bei einem einzigen Bildschirm gibt es nichts zu wählen.</summary>
    public bool MehrereBildschirme => _anschluss.Bildschirmauswahl().Count > 1;

    /// <summary>
    /// Screen number 0 means the overlay follows the game, as the message says. Any other number
    /// pins it to the named screen.
    /// </summary>
    public string Bildschirm
    {
        get => _anschluss.Bildschirmname(_einstellungen.Bildschirmnummer);
        set
        {
            var nummer = _anschluss.Bildschirmnummer(value);
            if (nummer == _einstellungen.Bildschirmnummer) return;
            _einstellungen.Bildschirmnummer = nummer;
            OnPropertyChanged();
            Melde(nummer == 0 ? Uebersetzung.Text("Das Overlay folgt dem Spiel.") : Uebersetzung.Text("Das Overlay bleibt auf {0}.", value));
            // A sample is shown only while the overlay is not off, that is while the place number
            // is greater than 0.
            if (_einstellungen.Einblendplatznummer > 0) _anschluss.ZeigeOverlayprobe();
        }
    }

    /// <summary>
    /// Turning announcements on plays the fixed test sentence, and turning them off calls
    /// AnsageStumm. Both happen after the setting is stored.
    /// </summary>
    public bool AnsagenAn
    {
        get => _einstellungen.AnsagenAn;
        set
        {
            if (_einstellungen.AnsagenAn == value) return;
            _einstellungen.AnsagenAn = value;
            OnPropertyChanged();
            Melde(value ? Uebersetzung.Text("Ansagen sind an.") : Uebersetzung.Text("Ansagen sind aus."));
            if (value) _anschluss.AnsageProbe("Auftrag wurde erfolgreich gestartet.");
            else _anschluss.AnsageStumm();
        }
    }

    /// <summary>
    /// Voice names come from Ansagestimmen. The property below maps the stored number to a name
    /// through AusNummer and Name.
    /// </summary>
    public IReadOnlyList<string> Ansagestimmen => MibeNix.Ansage.Ansagestimmen.Namen;

    public string Ansagestimme
    {
        get => MibeNix.Ansage.Ansagestimmen.Name(MibeNix.Ansage.Ansagestimmen.AusNummer(_einstellungen.Ansagestimmenummer));
        set
        {
            var nummer = MibeNix.Ansage.Ansagestimmen.Nummer(value);
            // If the chosen name maps to the number already stored, nothing is saved and no
            // preview plays.
            if (nummer == _einstellungen.Ansagestimmenummer) return;
            _einstellungen.Ansagestimmenummer = nummer;
            OnPropertyChanged();
            Melde(Uebersetzung.Text("Die Ansagen sprechen jetzt {0}.", value.ToLowerInvariant()));
            // The new voice is previewed only when announcements are on.
            if (_einstellungen.AnsagenAn) _anschluss.AnsageProbe("Auftrag wurde erfolgreich gestartet.");
        }
    }

    public int Ansagelautstaerke
    {
        get => _einstellungen.Ansagelautstaerke;
        set
        {
            // The volume is clamped before the comparison: 0 becomes 5 and 130 becomes 100.
            // Dragging further below 5 therefore changes nothing and raises no events.
            var eingeklemmt = Math.Clamp(value, 5, 100);
            if (_einstellungen.Ansagelautstaerke == eingeklemmt) return;
            _einstellungen.Ansagelautstaerke = eingeklemmt;
            OnPropertyChanged();
            // Lautstaerketext is derived from the volume, so it needs its own change event.
            OnPropertyChanged(nameof(Lautstaerketext));

            // Beim Ziehen fällt viel ein. Wir sprechen erst, wenn der Schieber
            // kurz ruhig steht, sonst käme eine Testansage für jede Stellung,
            // die jemand nur durchquert.
            var nummer = ++_lautstaerkeprobe;
            // The task is discarded on purpose. The setter returns at once, and
            // SpieleLautstaerkeprobeAsync decides later whether it still plays.
            _ = SpieleLautstaerkeprobeAsync(nummer);
        }
    }

    /// <summary>
    /// Debounce: each call waits 450 ms and plays only if no newer call has raised the counter in
    /// the meantime. Example: moves to 40, 41 and 42 within 450 ms get numbers 7, 8 and 9. The
    /// waits for 7 and 8 find the counter at 9 and return, so only one sample plays, 450 ms after
    /// the last move.
    /// </summary>
    private async Task SpieleLautstaerkeprobeAsync(int nummer)
    {
        await Task.Delay(450);
        // AnsagenAn is checked after the wait, so turning announcements off during the delay also
        // cancels the sample.
        if (nummer != _lautstaerkeprobe || !_einstellungen.AnsagenAn) return;
        _anschluss.AnsageProbe("Auftrag wurde erfolgreich gestartet.");
    }

    /// <summary>
    /// A volume of 75 gives "75 %".
    /// </summary>
    public string Lautstaerketext => $"{Ansagelautstaerke} %";

    /// <summary>
    /// This toggle only stores the flag and posts a message. No call to the connection is made
    /// here.
    /// </summary>
    public bool DiscordAn
    {
        get => _einstellungen.DiscordAn;
        set
        {
            if (_einstellungen.DiscordAn == value) return;
            _einstellungen.DiscordAn = value;
            OnPropertyChanged();
            Melde(value
                ? Uebersetzung.Text("Discord zeigt jetzt, dass du MibeNix nutzt.")
                : Uebersetzung.Text("Discord zeigt MibeNix nicht mehr an."));
        }
    }

    /// <summary>Ob ein eigenes Hintergrundbild gewählt ist. Steuert, was der Knopf daneben zeigt.</summary>
    public bool EigenesBildGesetzt => _einstellungen.Hintergrundbild != null;

    /// <summary>Der Name unter dem Knopf, wenn ein Bild gewählt ist.</summary>
    public string Hintergrundname
    {
        // Only the file name is shown, without the folder. For example, C:\Bilder\wald.png gives
        // "wald.png". With no image set, a fixed sentence is shown.
        get
        {
            var datei = _einstellungen.Hintergrundbild;
            return datei == null ? Uebersetzung.Text("Kein eigenes Bild gewählt") : Path.GetFileName(datei);
        }
    }

    public double Hintergrunddeckung
    {
        get => _einstellungen.Hintergrunddeckung;
        set
        {
            // The 0.001 tolerance ignores tiny floating-point changes from the slider, so they
            // cause no save and no change events.
            if (Math.Abs(_einstellungen.Hintergrunddeckung - value) < 0.001) return;
            _einstellungen.Hintergrunddeckung = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Deckungstext));
        }
    }

    /// <summary>
    /// The coverage is a fraction shown as a whole percentage. For example, 0.35 gives "35 %".
    /// </summary>
    public string Deckungstext => $"{Hintergrunddeckung * 100:N0} %";

    /// <summary>
    /// Öffnet den Dialog zum Wählen der Datei und übernimmt das Bild, wenn es passt.
    /// Ob die Datei ein brauchbares Bild ist, prüft der Anschluss.
    /// </summary>
    [RelayCommand]
    private async Task WaehleHintergrundAsync()
    {
        // A null result means the dialog was cancelled. The method returns before Fehler is
        // cleared.
        var quelle = await _oberflaeche.WaehleDateiAsync(Profildatei.Hintergrund);
        if (quelle == null) return;

        Fehler = "";
        // The connection checks whether the image can be shown before anything is taken over, so
        // an unusable file never reaches the settings.
        if (!_anschluss.BildTaugt(quelle))
        {
            Fehler = Uebersetzung.Text("Dieses Bild kann die App nicht anzeigen. PNG, JPG oder BMP gehen sicher.");
            return;
        }
        try
        {
            // First attempt: take the image over through UebernimmHintergrund. Any exception from
            // it leads to the fallback below.
            _einstellungen.UebernimmHintergrund(quelle);
            MeldeHintergrund(Uebersetzung.Text("Dein Bild liegt jetzt über dem Hintergrund."));
        }
        catch (Exception kopierfehler)
        {
            // Übernehmen scheiterte. Dann wird das Bild an seinem Platz gelesen.
            try
            {
                // Fallback: keep reading the image from where it is, which is why the message
                // warns against moving the file.
                _einstellungen.NimmHintergrundDirekt(quelle);
                MeldeHintergrund(Uebersetzung.Text("Dein Bild liegt jetzt über dem Hintergrund. Es wird an seinem Platz gelesen, verschiebe es also nicht."));
            }
            catch (Exception lesefehler)
            {
                // Both failures end up in one message, showing the error from taking the image
                // over and the error from reading it in place.
                Fehler = Uebersetzung.Text("Das Bild ließ sich nicht übernehmen: {0} Und auch nicht direkt lesen: {1}",
                    kopierfehler.Message, lesefehler.Message);
            }
        }
    }

    /// <summary>Legt die eigene Datei weg und stellt den Hintergrund von MibeNix wieder her.</summary>
    [RelayCommand]
    private void VergissHintergrund()
    {
        // Resets to the default background and uses the same notification path as choosing an
        // image.
        _einstellungen.VergissHintergrund();
        MeldeHintergrund(Uebersetzung.Text("Der Hintergrund ist wieder der von MibeNix."));
    }

    /// <summary>Gemeinsamer Teil nach jeder Änderung am eigenen Hintergrund.</summary>
    private void MeldeHintergrund(string text)
    {
        // Both properties are computed from Hintergrundbild. Every path that changes the image
        // must go through here, or the button and the file name will show old values.
        OnPropertyChanged(nameof(EigenesBildGesetzt));
        OnPropertyChanged(nameof(Hintergrundname));
        Melde(text);
    }

    /// <summary>
    /// Stores the flag and posts a status message. No other component is called from this setter.
    /// </summary>
    public bool AntiAfkAn
    {
        get => _einstellungen.AntiAfkAn;
        set
        {
            if (_einstellungen.AntiAfkAn == value) return;
            _einstellungen.AntiAfkAn = value;
            OnPropertyChanged();
            Melde(value
                ? Uebersetzung.Text("Anti-AFK ist an, alle 8 Minuten.")
                : Uebersetzung.Text("Anti-AFK ist aus."));
        }
    }

    /// <summary>Wie lang der Text sein darf.</summary>
    public int AntiAfkHoechstlaenge => 250;

    /// <summary>
    /// The setter has no equality check and notifies on every write, so AntiAfkZaehler follows each
    /// keystroke.
    /// </summary>
    public string AntiAfkText
    {
        get => _einstellungen.AntiAfkText;
        set { _einstellungen.AntiAfkText = value; OnPropertyChanged(); OnPropertyChanged(nameof(AntiAfkZaehler)); }
    }

    /// <summary>
    /// 42 characters give "42 / 250". The maximum comes from AntiAfkHoechstlaenge.
    /// </summary>
    public string AntiAfkZaehler => $"{AntiAfkText.Length} / {AntiAfkHoechstlaenge}";

    /// <summary>Untere und obere Anzeige des Schiebers. Die Grenzen selbst stehen in <see cref="AntiAfkRegeln"/>.</summary>
    public double AntiAfkKleinsterTakt => 3;
    /// <summary>
    /// These two values only set the slider's ends. SaeubereTakt in the setter below decides which
    /// values are accepted.
    /// </summary>
    public double AntiAfkGroesstenTakt => 30;

    /// <summary>Alle wie viele Minuten Anti-AFK meldet.</summary>
    /// <remarks>Der Schieber gibt Kommazahlen her. <see cref="AntiAfkRegeln.SaeubereTakt"/> hält den Wert in den
    /// erlaubten Grenzen.</remarks>
    public double AntiAfkTakt
    {
        // The slider gives decimals, which are rounded before SaeubereTakt applies the limits.
        // Math.Round rounds halves to the even number: 7.6 gives 8, 7.5 gives 8 and 8.5 gives 8.
        get => _einstellungen.AntiAfkTaktMinuten;
        set
        {
            var eingeklemmt = AntiAfkRegeln.SaeubereTakt((int)Math.Round(value));
            if (_einstellungen.AntiAfkTaktMinuten == eingeklemmt) return;
            _einstellungen.AntiAfkTaktMinuten = eingeklemmt;
            OnPropertyChanged();
            OnPropertyChanged(nameof(AntiAfkTakttext));
        }
    }

    /// <summary>
    /// Built from the stored, cleaned minutes rather than the raw slider value, so the text matches
    /// what was actually saved.
    /// </summary>
    public string AntiAfkTakttext => AntiAfkRegeln.Takttext(_einstellungen.AntiAfkTaktMinuten);

    /// <summary>Nur im Stand melden.</summary>
    public bool AntiAfkNurImStand
    {
        get => _einstellungen.AntiAfkNurImStand;
        set
        {
            // One stored flag drives three bindings: this property, its inverse
            // AntiAfkAuchImFahren and the hint text, and all three are notified together.
            if (_einstellungen.AntiAfkNurImStand == value) return;
            _einstellungen.AntiAfkNurImStand = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(AntiAfkAuchImFahren));
            OnPropertyChanged(nameof(AntiAfkFahrhinweis));
        }
    }

    /// <summary>Die andere Richtung des Schalters als eigene Eigenschaft.</summary>
    public bool AntiAfkAuchImFahren
    {
        // Reads and writes go through AntiAfkNurImStand, so there is only one stored value.
        // Writing true here stores false there and raises that setter's events.
        get => !AntiAfkNurImStand;
        set => AntiAfkNurImStand = !value;
    }

    /// <summary>Der Zusatz zum Standschalter.</summary>
    public string AntiAfkFahrhinweis => AntiAfkRegeln.Fahrhinweis(_einstellungen.AntiAfkNurImStand);

    /// <summary>
    /// A plain toggle with an equality check. It posts no message.
    /// </summary>
    public bool AntiAfkAuchImHintergrund
    {
        get => _einstellungen.AntiAfkAuchImHintergrund;
        set { if (_einstellungen.AntiAfkAuchImHintergrund == value) return; _einstellungen.AntiAfkAuchImHintergrund = value; OnPropertyChanged(); }
    }

    /// <summary>Der Name der Taste, oder die Aufforderung, solange auf eine Taste gewartet wird.</summary>
    public string AntiAfkKuerzel => HoertAufTaste
        ? Tastenkuerzelregeln.Aufforderung
        : _anschluss.Tastenname(_einstellungen.AntiAfkKuerzel);

    /// <summary>Der Satz unter dem Kürzel: warum es nicht taugt, oder was es tut.</summary>
    public string AntiAfkKuerzelhinweis
    {
        // An invalid shortcut returns the rule's own hint. A valid one gives a sentence with the
        // key name, plus an extra warning when Tastenkuerzelregeln.Riskant reports the key.
        get
        {
            var kuerzel = _einstellungen.AntiAfkKuerzel;
            if (!Tastenkuerzelregeln.Gueltig(kuerzel)) return Tastenkuerzelregeln.Hinweis(kuerzel);
            var satz = Uebersetzung.Text("{0} schaltet Anti-AFK an und aus, auch wenn das Spiel im Vordergrund ist.", _anschluss.Tastenname(kuerzel));
            return Tastenkuerzelregeln.Riskant(kuerzel)
                ? satz + Uebersetzung.Text(" Diese Taste wird dabei überall abgefangen, auch beim Schreiben im Chat.")
                : satz;
        }
    }

    public bool HoertAufTaste
    {
        get => _hoertAufTaste;
        // AntiAfkKuerzel switches between the prompt and the key name depending on this flag, so
        // it is notified together with it.
        set { if (_hoertAufTaste == value) return; _hoertAufTaste = value; OnPropertyChanged(); OnPropertyChanged(nameof(AntiAfkKuerzel)); }
    }

    /// <summary>
    /// Merkt die gedrückte Kombination. Eine ungültige geht nicht durch.
    /// </summary>
    public bool SetzeKuerzel(Tastenkuerzel kuerzel)
    {
        // An invalid combination returns false, and the stored shortcut, its events and
        // HoertAufTaste all stay as they were.
        if (!Tastenkuerzelregeln.Gueltig(kuerzel)) return false;

        // After storing, the key name and the hint sentence are both notified, because both are
        // computed from the shortcut.
        _einstellungen.AntiAfkKuerzel = kuerzel;
        OnPropertyChanged(nameof(AntiAfkKuerzel));
        OnPropertyChanged(nameof(AntiAfkKuerzelhinweis));
        return true;
    }

    /// <summary>Untere und obere Anzeige des Reglers. Die Grenzen selbst stehen bei <see cref="Darstellungsregeln"/>.</summary>
    public double DarstellungKleinste => 80;
    /// <summary>
    /// These three values only configure the slider. The steps actually allowed come from
    /// Darstellungsregeln.SaeubereGroesse.
    /// </summary>
    public double DarstellungGroesste => 160;

    /// <summary>Wie weit der Regler bei jedem Schritt springt, in Prozentpunkten.</summary>
    public double DarstellungSchritt => 5;

    /// <summary>
    /// Der Regler gibt Kommazahlen her und die Einstellung ganze Zahlen, also wird hier angeglichen.
    /// <see cref="Darstellungsregeln.SaeubereGroesse"/> hält den Wert in den erlaubten Stufen.
    /// </summary>
    public double Darstellungsgroesse
    {
        get => _einstellungen.Schriftgroesse;
        set
        {
            // Rounded first, then turned into an allowed step. For example, 117.4 becomes 117
            // before SaeubereGroesse decides the final step.
            var stufe = Darstellungsregeln.SaeubereGroesse((int)Math.Round(value));
            if (_einstellungen.Schriftgroesse == stufe) return;
            _einstellungen.Schriftgroesse = stufe;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Darstellungstext));
        }
    }

    /// <summary>
    /// Formatted from the stored size, so it shows the cleaned step and not the raw slider value.
    /// </summary>
    public string Darstellungstext => Darstellungsregeln.Text(_einstellungen.Schriftgroesse);

    /// <summary>
    /// The reset goes through the Darstellungsgroesse setter, so cleaning, the equality check and
    /// the change events all apply.
    /// </summary>
    [RelayCommand]
    private void SetzeDarstellungZurueck() => Darstellungsgroesse = 100;

    /// <summary>
    /// Only forwards to the connection and keeps no state here.
    /// </summary>
    [RelayCommand]
    private void OeffneFahrtoverlaykonfiguration() => _anschluss.OeffneFahrtoverlaykonfiguration();

    /// <summary>
    /// A plain toggle with an equality check. It posts no message.
    /// </summary>
    public bool AntiAfkTonAn
    {
        get => _einstellungen.AntiAfkTonAn;
        set { if (_einstellungen.AntiAfkTonAn == value) return; _einstellungen.AntiAfkTonAn = value; OnPropertyChanged(); }
    }

    /// <summary>Das Namensfeld steht nur offen, solange kein Antrag läuft.</summary>
    public bool ZeigeNamensfeld => NamenAendern && !AntragLaeuft;

    /// <summary>Ob gerade ein Antrag läuft.</summary>
    public bool AntragLaeuft => Antragsstand is { LaeuftEiner: true };
    /// <summary>
    /// Empty when Antragsstand is null or has no hint. ZeigeAntragshinweis depends on that length.
    /// </summary>
    public string Antragshinweis => Antragsstand?.Hinweis ?? "";
    public bool ZeigeAntragshinweis => Antragshinweis.Length > 0;

    /// <summary>
    /// Opens and closes the name field. ZeigeNamensfeld also hides it while a request is in
    /// progress.
    /// </summary>
    [RelayCommand]
    private void KlappNamenAuf() => NamenAendern = !NamenAendern;

    /// <summary>
    /// A failed read is swallowed, and Antragsstand keeps its previous value.
    /// </summary>
    private async Task LiesAntragAsync()
    {
        try
        {
            Antragsstand = await _api.EigeneAntraegeAsync();
            OnPropertyChanged(nameof(Antragshinweis));
        }
        catch (ApiException)
        {
            // Ohne Antrag steht einfach nichts davon da.
        }
    }

    [RelayCommand]
    private async Task BeantrageNamenAsync()
    {
        Fehler = "";
        // Checked locally with the same message the server code "name_taugt_nicht" produces, so
        // both paths read the same.
        if (!Antragsregeln.BenutzernameTaugt(Wunschname))
        {
            Fehler = Uebersetzung.Text("Der Name muss zwischen drei und zweiunddreißig Zeichen lang sein.");
            return;
        }
        try
        {
            // The wish is trimmed before it is sent. The field closes and the request is read back
            // only after the call has succeeded.
            await _api.BeantrageBenutzernameAsync(new Antragswunsch(Wunschname.Trim()));
            NamenAendern = false;
            Melde(Uebersetzung.Text("Antrag ist eingereicht. Wir sehen ihn uns an, du bekommst Bescheid."));
            await LiesAntragAsync();
        }
        catch (ApiException ex)
        {
            // Known server codes become fixed, translated sentences. Any other code shows the
            // server's message.
            Fehler = ex.Code switch
            {
                "antrag_laeuft" => Uebersetzung.Text("Es läuft schon ein Antrag von dir. Warte den bitte ab."),
                "gleicher_name" => Uebersetzung.Text("So heißt du schon."),
                "wort_verboten" => Uebersetzung.Text("In dem Namen steckt ein Wort, das wir nicht durchlassen. Such dir bitte einen anderen aus."),
                "name_taugt_nicht" => Uebersetzung.Text("Der Name muss zwischen drei und zweiunddreißig Zeichen lang sein."),
                _ => ex.Message,
            };
        }
    }

    /// <summary>
    /// An empty Spedition string counts as having no company. Leaving also requires not being the
    /// owner and no company data loading.
    /// </summary>
    public bool HatSpedition => Spedition.Length > 0;
    public bool KannVerlassen => HatSpedition && !IstInhaber && !FirmaLaedt;

    /// <summary>Die Beschriftung des Knopfs zum Verlassen, passend zur Art.</summary>
    public string Verlassentext => ImBusunternehmen
        ? Uebersetzung.Text("Busunternehmen verlassen")
        : Uebersetzung.Text("Spedition verlassen");

    /// <summary>Danach fragen wir beim Verlassen.</summary>
    public string Austrittsfrage => ImBusunternehmen
        ? Uebersetzung.Text("Warum verlässt du das Busunternehmen?")
        : Uebersetzung.Text("Warum verlässt du die Spedition?");

    /// <summary>Inhaber können die Art nicht verlassen, in der sie Inhaber sind.</summary>
    public string Inhaberhinweis => ImBusunternehmen
        ? Uebersetzung.Text("Als Inhaber kannst du das Busunternehmen nicht verlassen. Löse es unter Busunternehmen → Allgemein auf, wenn du es beenden willst.")
        : Uebersetzung.Text("Als Inhaber kannst du die Spedition nicht verlassen. Löse sie unter Spedition → Allgemein auf, wenn du sie beenden willst.");

    /// <summary>
    /// The wording depends only on ImBusunternehmen, which ZeigeFirmaAsync and UebernimmFirma set.
    /// </summary>
    public string Austrittshinweis => ImBusunternehmen
        ? Uebersetzung.Text("Wenn du gehst, brauchst du einen kurzen Grund. Das Busunternehmen sieht den Austritt danach.")
        : Uebersetzung.Text("Wenn du gehst, brauchst du einen kurzen Grund. Die Spedition sieht den Austritt danach.");

    /// <summary>Ob du zwischen Spedition und Busunternehmen umschalten kannst.</summary>
    public bool HatFirmenreiter => _sitzung.User is { KannUmschalten: true };
    /// <summary>
    /// These two act as a pair of option buttons. Writing false does nothing, so only the button
    /// being selected changes Firma.
    /// </summary>
    public bool IstSpeditionsreiter { get => Firma == Firmenart.Spedition; set { if (value) Firma = Firmenart.Spedition; } }
    public bool IstBusreiter { get => Firma == Firmenart.Busunternehmen; set { if (value) Firma = Firmenart.Busunternehmen; } }

    /// <summary>Mit welcher Firma wir reden. Mit Reitern über die gewählte Art.</summary>
    private ApiClient FirmenApi => HatFirmenreiter ? _api.Fuer(Firma) : _api;

    /// <summary>Setzt die Anzeige auf die Art, die wir offen haben.</summary>
    private void UebernimmFirma(SessionUser nutzer)
    {
        // Null name or role becomes an empty string, so text bindings never receive null.
        Firmenname = nutzer.CompanyName ?? "";
        Firmenrolle = nutzer.RoleName ?? "";
        IstInhaber = nutzer.IsOwner;
        ImBusunternehmen = nutzer.ImBusunternehmen;
    }

    /// <summary>
    /// Each call takes a new run number and resets FirmaLaedt first.
    /// </summary>
    private async Task ZeigeFirmaAsync()
    {
        var lauf = ++_firmenlauf;
        FirmaLaedt = false;

        var nutzer = _sitzung.User;
        // Returns early when the user cannot switch or when the selected kind is the session's
        // own, which needs no extra request.
        if (nutzer is not { KannUmschalten: true } || nutzer.Firmenart == Firma) return;

        // Verlassen steht aus, bis die andere Art geantwortet hat.
        Firmenname = (Firma == Firmenart.Busunternehmen ? nutzer.BusunternehmenName : nutzer.SpeditionName) ?? "";
        // While the other kind loads, the name comes from session data, the role is empty and
        // owner is false. Together with FirmaLaedt this keeps KannVerlassen false.
        Firmenrolle = "";
        IstInhaber = false;
        ImBusunternehmen = Firma == Firmenart.Busunternehmen;
        FirmaLaedt = true;
        try
        {
            var andere = await _api.Fuer(Firma).ResumeSessionAsync();
            // Outdated replies are dropped. Example: switch to bus (run 5), then back (run 6)
            // before the reply arrives. Run 5 then sees 6 and leaves the display alone.
            if (lauf != _firmenlauf) return;
            UebernimmFirma(andere);
            FirmaLaedt = false;
        }
        catch (ApiException ex)
        {
            // Only the latest run may report an error. Older runs fail silently.
            if (lauf == _firmenlauf) Fehler = ex.Message;
        }
    }

    /// <summary>Wie die Art heißt, in der du gerade bist.</summary>
    public string Firmenfeld => ImBusunternehmen ? Uebersetzung.Text("Busunternehmen") : Uebersetzung.Text("Spedition");

    public bool ZeigeZweiteFirma => FehlendeFirma is not null;

    /// <summary>
    /// Any value other than Spedition, including null, gives the bus text. The text is shown only
    /// when ZeigeZweiteFirma is true.
    /// </summary>
    public string ZweiteFirmaText => FehlendeFirma == Firmenart.Spedition
        ? Uebersetzung.Text("Spedition gründen oder beitreten")
        : Uebersetzung.Text("Busunternehmen gründen oder beitreten");

    [RelayCommand]
    private void OeffneZweiteFirma()
    {
        // The pattern match passes only a non-null kind to the session.
        if (FehlendeFirma is { } art) _sitzung.WuenscheZweiteFirma(art);
    }

    /// <summary>Der Grund braucht mindestens zehn Zeichen.</summary>
    public bool AustrittBereit => KannVerlassen && !AustrittLaeuft && !(Austrittsgrund.Trim().Length < 10);

    /// <summary>
    /// The upper limit for the reason field. The ten-character minimum is enforced in
    /// AustrittBereit above.
    /// </summary>
    public int MaxAustrittsgrund => 3000;

    /// <summary>
    /// The opposite of TelemetrieLaeuft, so a check cannot be started again while one is running.
    /// </summary>
    public bool TelemetrieBereit => !TelemetrieLaeuft;
    public bool ZeigeTelemetriebericht => Telemetriebericht.Length > 0;

    /// <summary>Der gewählte Ordner, sonst der Hinweis, dass über Steam gesucht wird.</summary>
    public string Spielordnername => Ordnername(_einstellungen.Spielordner);
    public string SpielordnernameAts => Ordnername(_einstellungen.SpielordnerAts);
    /// <summary>
    /// Both null and an empty string count as no folder chosen and show the automatic-search text.
    /// </summary>
    private static string Ordnername(string? ordner) =>
        ordner is { Length: > 0 } ? ordner : Uebersetzung.Text("Wird über Steam gesucht");
    /// <summary>Ob jemand einen Ordner gewählt hat.</summary>
    public bool EigenerSpielordner => _einstellungen.Spielordner is { Length: > 0 };
    /// <summary>
    /// The same rule as above: only a non-empty string counts as a chosen folder.
    /// </summary>
    public bool EigenerSpielordnerAts => _einstellungen.SpielordnerAts is { Length: > 0 };

    /// <summary>
    /// Prüft die Telemetrie. Das Ergebnis steht im Bericht statt in der roten Zeile.
    /// </summary>
    [RelayCommand]
    private async Task PruefeTelemetrieAsync()
    {
        // Overlapping runs are refused. The finally block frees the guard whether the check
        // succeeded or threw.
        if (TelemetrieLaeuft) return;
        TelemetrieLaeuft = true;
        Telemetriebericht = Uebersetzung.Text("Wird geprüft…");
        try
        {
            Telemetriebericht = await _anschluss.BerichteTelemetrieAsync();
        }
        catch (Exception ex)
        {
            // Errors land in the report instead of Fehler, as the summary describes, so they stay
            // next to the check.
            Telemetriebericht = ex.Message;
        }
        finally
        {
            TelemetrieLaeuft = false;
        }
    }

    /// <summary>
    /// Passes a title and a setter to WaehleOrdnerAsync, so both games share the same dialog, check
    /// and refresh.
    /// </summary>
    [RelayCommand]
    private Task WaehleSpielordnerAsync() =>
        WaehleOrdnerAsync(Uebersetzung.Text("Ordner von Euro Truck Simulator 2 wählen"), ordner => _einstellungen.Spielordner = ordner);

    [RelayCommand]
    private Task VergissSpielordnerAsync()
    {
        // Null goes back to the automatic search. The refresh then starts a new check straight
        // away.
        _einstellungen.Spielordner = null;
        return MeldeSpielordnerAsync();
    }

    [RelayCommand]
    private Task WaehleSpielordnerAtsAsync() =>
        WaehleOrdnerAsync(Uebersetzung.Text("Ordner von American Truck Simulator wählen"), ordner => _einstellungen.SpielordnerAts = ordner);

    /// <summary>Lässt einen Ordner wählen und übernimmt ihn, wenn ein Spiel darin steckt.</summary>
    private async Task WaehleOrdnerAsync(string titel, Action<string> setze)
    {
        // Null means the dialog was cancelled, and nothing changes.
        var ordner = await _oberflaeche.WaehleOrdnerAsync(titel);
        if (ordner == null) return;

        // An unsuitable folder is reported in the report text, not in Fehler, and the stored
        // folder stays as it was.
        if (!_anschluss.SpielordnerTaugt(ordner))
        {
            Telemetriebericht = Uebersetzung.Text("In diesem Ordner steckt kein Spiel. Gesucht wird der Ordner, in dem bin\\win_x64 liegt.");
            return;
        }

        // The folder is stored only after the check has passed, followed by the refresh and a new
        // check.
        setze(ordner);
        await MeldeSpielordnerAsync();
    }

    [RelayCommand]
    private Task VergissSpielordnerAtsAsync()
    {
        _einstellungen.SpielordnerAts = null;
        return MeldeSpielordnerAsync();
    }

    /// <summary>
    /// Notifies the name and the flag for both games, whichever one changed. If a check is already
    /// running, PruefeTelemetrieAsync returns at once.
    /// </summary>
    private Task MeldeSpielordnerAsync()
    {
        OnPropertyChanged(nameof(Spielordnername));
        OnPropertyChanged(nameof(EigenerSpielordner));
        OnPropertyChanged(nameof(SpielordnernameAts));
        OnPropertyChanged(nameof(EigenerSpielordnerAts));
        // Nach jedem Ordnerwechsel gleich neu prüfen.
        return PruefeTelemetrieAsync();
    }

    public bool Vorabversionen
    {
        get => _einstellungen.Vorabversionen;
        set
        {
            // Refused switch-on: the value stays unchanged, but OnPropertyChanged still fires so
            // the bound toggle reads the stored false again and springs back.
            if (value && !IstBetaTester)
            {
                Fehler = Uebersetzung.Text("Nur Beta-Tester können die Open Beta einschalten.");
                OnPropertyChanged();
                return;
            }
            // Equal values return here, after the permission check.
            if (_einstellungen.Vorabversionen == value) return;
            _einstellungen.Vorabversionen = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(DarfFahrtoverlaySehen));
            OnPropertyChanged(nameof(Passwert));
            Melde(value
                ? Uebersetzung.Text("Die Open Beta wird eingerichtet.")
                : Uebersetzung.Text("Die gewohnte Fassung wird wiederhergestellt."));
            // The channel switch runs without being awaited, so the setter returns at once.
            // WechsleKanalAsync handles the result.
            _ = WechsleKanalAsync(value);
        }
    }

    private async Task WechsleKanalAsync(bool nachBeta)
    {
        // When the connection reports success, nothing more is needed.
        if (await _anschluss.WechsleKanalAsync(nachBeta))
        {
            return;
        }

        // On failure, both properties are notified so the bindings read whatever the settings hold
        // at that point.
        OnPropertyChanged(nameof(Vorabversionen));
        OnPropertyChanged(nameof(Passwert));
    }

    /// <summary>Welcher Teil der Beta-Bewerbung zu sehen ist.</summary>
    public bool ZeigtBetaVoraus => Betatesterstand?.Stand == "Voraus";
    /// <summary>
    /// Both compare the Stand string. A null Betatesterstand makes both false, so neither section
    /// shows.
    /// </summary>
    public bool ZeigtBetaFormular => Betatesterstand?.Stand == "Bewerben";
}
