/*
 * Runs the admin panel's commands for survey answers, creating and closing surveys, announcements
 * and beta testers. Most commands first check the role and their input, clear Fehler and Meldung,
 * call _api, set Meldung and then reload what they changed; an ApiException message lands in
 * Fehler instead. Every change to a beta tester ends in NachBetaEingriffAsync, which reloads the
 * list, regroups the cards through Betaweg and refreshes the card and profile open in the drawer.
 * Rejecting and revoking take two steps: FrageBetaEingriff remembers the card and the kind in
 * _betaEingriffKarte and BetaEingriff, and FuehreBetaEingriffAusAsync reads both and clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels;

/// <summary>
/// Das Admin-Panel hinter den Türen: Ankündigungen, Umfragen, Beta-Tester.
/// </summary>
public sealed partial class AdminpanelViewModel : ObservableObject
{
    // ----- Umfragen

    [RelayCommand]
    private async Task SendeUmfrageantwortAsync()
    {
        // The target is read once, so later changes to UmfrageantwortZiel during the await do not
        // change which answer is sent or whose name the message shows.
        var ziel = UmfrageantwortZiel;
        if (ziel is null || !DarfUmfragen) return;
        Fehler = ""; Meldung = "";

        var titel = UmfrageantwortTitel.Trim();
        var text = UmfrageantwortText.Trim();
        // Lengths are counted after Trim: the title must be 3 to 140 characters and the text 3 to
        // 4000. For example, "  ok " trims to 2 characters and is refused.
        if (titel.Length is < 3 or > 140 || text.Length is < 3 or > 4000)
        {
            Fehler = "Titel und Text brauchen je mindestens drei Zeichen.";
            return;
        }

        try
        {
            var wunsch = new Nachrichtenwunsch(titel, text);
            await _api.UmfragewertBeantwortenAsync(ziel.Id, wunsch);
            // The target is cleared only after the request succeeds. On an ApiException the form
            // stays filled and can be sent again.
            UmfrageantwortZiel = null;
            Meldung = $"Die Antwort liegt im Postfach von {ziel.Von}.";
            // The local row gets the sent text as its Antwort, so the list shows the answer
            // without reloading the surveys.
            ErsetzeUmfragetext(ziel.Id, umfragetext => umfragetext with { Antwort = text });
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    [RelayCommand]
    private async Task LadeUmfragenAsync()
    {
        Fehler = "";
        try
        {
            var zeilen = await _api.UmfrageverwaltungAsync();
            // The Id is kept before the list is cleared, because after Clear the selected object
            // may no longer be in the list.
            var vorher = GewaehlteUmfrage?.Id;
            Umfrageliste.Clear();
            foreach (var zeile in zeilen) Umfrageliste.Add(zeile);
            // Refilling the collection raises no change for this computed flag, so it is raised
            // here.
            OnPropertyChanged(nameof(KeineUmfragen));

            // Die bisherige Auswahl bleibt und holt ihre Auswertung neu;
            // sonst die aktive, sonst die erste.
            var natuerlich = Umfrageliste.FirstOrDefault(zeile => zeile.Id == vorher)
                             ?? Umfrageliste.FirstOrDefault(zeile => zeile.Aktiv)
                             ?? Umfrageliste.FirstOrDefault();
            // If the new pick equals the current selection, assigning it would change nothing, so
            // its evaluation is reloaded here. Otherwise only the selection is assigned.
            if (Equals(natuerlich, GewaehlteUmfrage))
            {
                await LadeAuswertungAsync(natuerlich);
            }
            else
            {
                GewaehlteUmfrage = natuerlich;
            }
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    [RelayCommand]
    private async Task UmfrageAnlegenAsync()
    {
        if (!DarfUmfragen) return;
        Fehler = ""; Meldung = "";

        // The title, the introduction and each question text are trimmed before the rules check
        // them, so whitespace alone never counts as content.
        var wunsch = new Umfragewunsch(
            NeueUmfrageTitel.Trim(),
            NeueUmfrageEinleitung.Trim(),
            NeueFragen.Select(frage => new Umfragefragewunsch(frage.Text.Trim(), frage.Art)).ToArray());

        // A null result means the request passes the rules. Any code not matched by name falls to
        // the default branch with the per-question message.
        var pruefung = Umfrageregeln.PruefeWunsch(wunsch);
        switch (pruefung)
        {
            case null: break;
            case "titel_ungueltig": Fehler = "Die Umfrage braucht einen Titel, höchstens 140 Zeichen."; return;
            case "einleitung_ungueltig": Fehler = "Die Einleitung ist zu lang, höchstens 1000 Zeichen."; return;
            case "fragen_ungueltig": Fehler = "Mindestens eine und höchstens 12 Fragen."; return;
            default: Fehler = "Jede Frage braucht einen Text, höchstens 300 Zeichen."; return;
        }

        try
        {
            await _api.UmfrageErstellenAsync(wunsch);
            // The form goes back to the starting questions only after a successful create.
            // NummeriereFragen runs after the refill so the new rows are numbered from the start.
            NeueUmfrageTitel = "";
            NeueUmfrageEinleitung = "";
            NeueFragen.Clear();
            foreach (var frage in Startfragen()) NeueFragen.Add(frage);
            NummeriereFragen();
            ZeigeNeueUmfrage = false;
            Meldung = "Die Umfrage läuft. Jeder sieht sie beim nächsten Start.";
            await LadeUmfragenAsync();

            // After the reload this selects the first row of the list, replacing whatever
            // LadeUmfragenAsync picked.
            GewaehlteUmfrage = Umfrageliste.FirstOrDefault();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    [RelayCommand]
    private async Task UmfrageSchliessenAsync()
    {
        // The confirmation target is cleared before the request, so the confirmation closes even
        // when closing the survey fails.
        if (ZuSchliessendeUmfrage is not { } umfrage || !DarfUmfragen) return;
        ZuSchliessendeUmfrage = null;
        Fehler = ""; Meldung = "";
        try
        {
            await _api.UmfrageSchliessenAsync(umfrage.Id);
            Meldung = "Die Umfrage ist geschlossen.";
            await LadeUmfragenAsync();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    // ----- Ankündigungen

    [RelayCommand]
    private async Task LadeAnkuendigungenAsync()
    {
        Fehler = "";
        try
        {
            var alle = await _api.AnkuendigungsverwaltungAsync();
            // The full result is stored, and ZeigeAnkuendigungen builds what is shown from that
            // stored list.
            _alleAnkuendigungen = alle.ToList();
            ZeigeAnkuendigungen();

            // Recipient counts are only fetched for roles allowed to announce. Other roles keep
            // their previous counts.
            if (DarfAnkuendigen)
            {
                var zahlen = await _api.AnkuendigungsempfaengerAsync();
                Ankuendigungsempfaengerzahlen = zahlen;
                AktualisiereAnkuendigungspruefung();
            }
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    [RelayCommand]
    private async Task AnkuendigungAbschaltenAsync(Ankuendigung? ankuendigung)
    {
        if (ankuendigung is null || !DarfAnkuendigen) return;
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.AnkuendigungAbschaltenAsync(ankuendigung.Id);
            Meldung = "Abgeschaltet. In der App ist sie sofort weg.";
            // A full reload follows, so the list shows the server's state after switching off.
            await LadeAnkuendigungenAsync();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    // ----- Beta-Tester

    public bool DarfBetatesterEingreifen =>
        Betatesterregeln.DarfEntscheiden(Rolle);

    public Betatesterweg Betaweg { get; }

    // ----- Bewerbungen und Testerliste -----

    [RelayCommand]
    private async Task LadeBetatesterListeAsync()
    {
        Fehler = "";
        try
        {
            // The settings are fetched before the list because VerteileBetatester passes both to
            // Betaweg.Verteile.
            BetatesterEinstellungen = await _api.BetatesterEinstellungenAsync();
            _betatesterAlle = await _api.BetatesterlisteAsync();
            VerteileBetatester();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    private void VerteileBetatester()
    {
        Betaweg.Verteile(_betatesterAlle, BetatesterEinstellungen, DarfBetatesterEingreifen);

        if (BetaOffeneKarte is not { } offen) return;
        // The open card is looked up again by UserId among the regrouped cards. If it is gone the
        // drawer closes; otherwise the drawer points to the fresh card.
        var frisch = Betaweg.Alle.FirstOrDefault(karte => karte.UserId == offen.UserId);
        if (frisch is null) SchliesseBetatesterdetail();
        else BetaOffeneKarte = frisch;
    }

    private async Task NachBetaEingriffAsync()
    {
        // The order matters: the list reload can close the drawer, and then no profile is fetched.
        await LadeBetatesterListeAsync();
        if (BetaOffeneKarte is { } karte) await LadeBetatesterprofilAsync(karte.UserId);
    }

    // ----- Eingriffe im Wartebereich -----

    [RelayCommand]
    private async Task BetatesterAnnehmenAsync(Betatesterkarte? karte)
    {
        // Accepting needs a card whose AnnehmenGeht is true and a role that may decide. A null
        // card fails the pattern too.
        if (karte is not { AnnehmenGeht: true } || !DarfBetatesterEingreifen) return;
        Fehler = ""; Meldung = "";
        try
        {
            // Accepting is keyed by the application Id, while pausing, revoking and reminders use
            // the user's Id.
            await _api.BetatesterAnnehmenAsync(karte.Zeile.BewerbungId);
            Meldung = $"{karte.Name} ist jetzt Beta-Tester. Nachricht ins Postfach ist raus.";
            await NachBetaEingriffAsync();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    private async Task BetatesterAblehnenAsync(Betatesterkarte karte, string kategorie, string text)
    {
        Fehler = ""; Meldung = "";
        try
        {
            await _api.BetatesterAblehnenAsync(karte.Zeile.BewerbungId,
                new Ablehnungswunsch(kategorie, text));
            Meldung = "Abgelehnt. Der Fahrer bekommt den Grund ins Postfach.";
            await NachBetaEingriffAsync();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    private async Task BetatesterEntziehenAsync(Betatesterkarte karte, string kategorie, string text)
    {
        Fehler = ""; Meldung = "";
        try
        {
            await _api.BetatesterEntziehenAsync(karte.UserId, new Entzugswunsch(kategorie, text));
            Meldung = "Entzogen. Discord-Rolle wird entfernt.";
            await NachBetaEingriffAsync();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    [RelayCommand]
    private async Task BetatesterPausierenAsync(Betatesterkarte? karte)
    {
        // Only active testers can be paused. The reason text is fixed and no free text is sent.
        if (karte is not { IstAktiv: true } || !DarfBetatesterEingreifen) return;
        Fehler = ""; Meldung = "";
        try
        {
            await _api.BetatesterDeaktivierenAsync(karte.UserId,
                new Entzugswunsch("Vom Team pausiert", null));
            Meldung = $"{karte.Name} ist pausiert. Die Uhr steht.";
            await NachBetaEingriffAsync();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    [RelayCommand]
    private async Task BetatesterReaktivierenAsync(Betatesterkarte? karte)
    {
        // Only paused testers can be reactivated.
        if (karte is not { IstPausiert: true } || !DarfBetatesterEingreifen) return;
        Fehler = ""; Meldung = "";
        try
        {
            await _api.BetatesterReaktivierenAsync(karte.UserId);
            Meldung = $"{karte.Name} ist wieder aktiv, die Uhr startet neu.";
            await NachBetaEingriffAsync();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    [RelayCommand]
    private Task BetatesterErinnernAsync(Betatesterkarte? karte)
    {
        // The role is not checked here; ErinnereBetatesterAsync checks it for both reminder
        // commands.
        if (karte is not { IstAktiv: true }) return Task.CompletedTask;
        return ErinnereBetatesterAsync([karte.UserId]);
    }

    [RelayCommand]
    private Task BetatesterAlleErinnernAsync()
    {
        var ids = new List<int>();
        // Collects the users of every card in the BaldEntzug group. If the group is empty, the
        // call below returns without a request.
        ids.AddRange(Betaweg.BaldEntzug.Karten.Select(karte => karte.UserId));
        return ErinnereBetatesterAsync(ids);
    }

    private async Task ErinnereBetatesterAsync(IReadOnlyList<int> ids)
    {
        if (ids.Count == 0 || !DarfBetatesterEingreifen) return;
        Fehler = ""; Meldung = "";
        try
        {
            // The message reports the count returned by the server, which can differ from the
            // number of Ids sent.
            var zahl = await _api.BetatesterErinnerungAsync(ids);
            Meldung = $"Erinnerung an {zahl} Tester ins Postfach geschickt.";
            await NachBetaEingriffAsync();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    // ----- Die Schublade -----

    public bool ZeigeBetaSchublade => BetaOffeneKarte is not null;

    /// <summary>Die Sterne-Blöcke zeigen sich nur bei Sterne-Karten.</summary>
    public bool BetaHatSterne => Betatesterprofil?.Sterne is { Count: > 0 };
    /// <summary>
    /// BetaOhneSterne is true only when a loaded profile has an empty star list. Without a profile,
    /// both flags are false.
    /// </summary>
    public bool BetaOhneSterne => Betatesterprofil?.Sterne is { Count: 0 };

    public string BetaSterneSchnitt
    {
        get
        {
            if (Betatesterprofil?.Sterne is not { Count: > 0 } sterne) return "";
            // The average is formatted with one decimal in the invariant culture, then the point
            // becomes a comma. For example, 3.66 from three ratings gives "Schnitt 3,7 aus 3".
            return $"Schnitt {Betatesterprofil.SterneSchnitt.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',')} aus {sterne.Count}";
        }
    }

    [RelayCommand]
    private async Task OeffneBetatesterAsync(Betatesterkarte? karte)
    {
        if (karte is null) return;
        // The old profile is cleared before the card is set, so the drawer never shows one
        // tester's profile under another's card. The note comes from the card first and is
        // replaced by the profile's note once it arrives.
        Betatesterprofil = null;
        BetatesterNotizText = karte.Zeile.Notiz ?? "";
        BetaOffeneKarte = karte;
        await LadeBetatesterprofilAsync(karte.UserId);
    }

    private async Task LadeBetatesterprofilAsync(int userId)
    {
        try
        {
            var profil = await _api.BetatesterprofilAsync(userId);
            // Drops stale answers. If card 7 is opened and then card 9 before 7's profile arrives,
            // 7's profile no longer matches the open card and is discarded.
            if (BetaOffeneKarte?.UserId != userId) return;
            Betatesterprofil = profil;
            BetatesterNotizText = profil.Notiz ?? "";
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    [RelayCommand]
    private void SchliesseBetatesterdetail()
    {
        // Clearing the card also hides the drawer, because ZeigeBetaSchublade depends on it.
        BetaOffeneKarte = null;
        Betatesterprofil = null;
    }

    [RelayCommand]
    private async Task BetatesterNotizSpeichernAsync()
    {
        if (BetaOffeneKarte is not { } karte || !DarfBetatesterEingreifen) return;
        Fehler = ""; Meldung = "";
        try
        {
            await _api.BetatesterNotizAsync(karte.UserId,
                new Betanotizwunsch(BetatesterNotizText.Trim()));
            Meldung = "Notiz gespeichert.";
            await NachBetaEingriffAsync();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    // ----- Grundauswahl (Ablehnen und Entziehen) -----

    public bool ZeigeBetaGrund => BetaEingriff.Length > 0;

    /// <summary>
    /// BetaEingriff holds "Ablehnen", "Entziehen" or the empty string. The empty string hides the
    /// reason dialog and gives an empty title and sentence.
    /// </summary>
    public string BetaGrundTitel => BetaEingriff switch
    {
        "Ablehnen" => $"Bewerbung von {_betaEingriffKarte?.Name} ablehnen",
        "Entziehen" => $"Status von {_betaEingriffKarte?.Name} entziehen",
        _ => "",
    };

    /// <summary>Im Entziehen steht klar, ob die Sperre greift oder ob die Pause reicht.</summary>
    public string BetaGrundSatz => BetaEingriff switch
    {
        "Ablehnen" =>
            $"Danach kann sich der Fahrer {BetatesterEinstellungen?.SperreNachAblehnungTage ?? 0} Tage lang nicht neu bewerben.",
        "Entziehen" =>
            "Hart: der Status ist weg, die Discord-Rolle auch. Für die Open Beta muss sich der Fahrer neu bewerben. Für eine Pause lieber \"Pausieren\".",
        _ => "",
    };

    /// <summary>
    /// Any value other than "Entziehen" gives the reject button.
    /// </summary>
    public string BetaGrundKnopf => BetaEingriff == "Entziehen" ? "Entziehen" : "Ablehnen";

    /// <summary>
    /// The reason list follows BetaEingriff; AndererGrund appears in both lists.
    /// </summary>
    public IReadOnlyList<string> BetaGrundliste =>
        BetaEingriff == "Entziehen" ? BetaEntzuggruende : BetaAblehngruende;

    public static IReadOnlyList<string> BetaAblehngruende { get; } =
    [
        AblehnungsGruende.ZuWenigEinsaetze,
        AblehnungsGruende.ProfilFehlt,
        AblehnungsGruende.KeinPlatz,
        AblehnungsGruende.AndererGrund,
    ];

    public static IReadOnlyList<string> BetaEntzuggruende { get; } =
    [
        AblehnungsGruende.LaengererAusfall,
        AblehnungsGruende.KeineRueckmeldung,
        AblehnungsGruende.RegelnVerstossen,
        AblehnungsGruende.AndererGrund,
    ];

    [RelayCommand]
    private void FrageBetaAblehnen(Betatesterkarte? karte)
    {
        if (karte is { IstOffen: true }) FrageBetaEingriff(karte, "Ablehnen");
    }

    [RelayCommand]
    private void FrageBetaEntziehen(Betatesterkarte? karte)
    {
        // Revoking is offered for active and for paused testers, rejecting only for open
        // applications.
        if (karte is { IstAktiv: true } or { IstPausiert: true }) FrageBetaEingriff(karte, "Entziehen");
    }

    private void FrageBetaEingriff(Betatesterkarte karte, string art)
    {
        if (!DarfBetatesterEingreifen) return;
        _betaEingriffKarte = karte;
        BetatesterGrundText = "";
        // BetaEingriff must be set before the category is chosen, because BetaGrundliste depends
        // on it. Otherwise the preset would come from the wrong list.
        BetaEingriff = art;
        BetatesterGrundKategorie = BetaGrundliste[0];
    }

    [RelayCommand]
    private void VerwirfBetaEingriff()
    {
        BetaEingriff = "";
        _betaEingriffKarte = null;
    }

    [RelayCommand]
    private async Task FuehreBetaEingriffAusAsync()
    {
        // All values are captured before VerwirfBetaEingriff clears them. The dialog therefore
        // closes before the request, and a null text is sent as an empty string.
        var art = BetaEingriff;
        var karte = _betaEingriffKarte;
        var kategorie = BetatesterGrundKategorie;
        var text = (BetatesterGrundText ?? "").Trim();
        VerwirfBetaEingriff();
        // Without a card or a category nothing is sent. An art other than both known kinds also
        // sends nothing.
        if (karte is null || string.IsNullOrEmpty(kategorie)) return;
        if (art == "Ablehnen") await BetatesterAblehnenAsync(karte, kategorie, text);
        else if (art == "Entziehen") await BetatesterEntziehenAsync(karte, kategorie, text);
    }

    // ----- Was die Leute schreiben -----

    [RelayCommand]
    private async Task BetatesterFeedbackGelesenAsync(Sternebewertungszeile? zeile)
    {
        // Marking feedback as read needs only DarfSehen, not the right to decide.
        if (zeile is null || !Betatesterregeln.DarfSehen(Rolle)) return;
        Fehler = ""; Meldung = "";
        try
        {
            await _api.BetatesterFeedbackGelesenAsync(zeile.Id);
            Meldung = "Als gelesen markiert.";
            await NachBetaEingriffAsync();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    public bool ZeigeBetaAntwort => BetaAntwortStern is not null;

    public string BetaAntworttitel => $"Antwort an {BetaOffeneKarte?.Name}";

    [RelayCommand]
    private void OeffneBetaAntwort(Sternebewertungszeile? zeile)
    {
        if (zeile is null) return;
        // The editor is prefilled with the answer already given, if any, so a resend overwrites
        // it.
        BetaAntworttext = zeile.AntwortText ?? "";
        BetaAntwortfehler = "";
        BetaAntwortStern = zeile;
    }

    [RelayCommand]
    private void VerwirfBetaAntwort()
    {
        BetaAntwortStern = null;
    }

    [RelayCommand]
    private async Task SendeBetaAntwortAsync()
    {
        if (BetaAntwortStern is not { } zeile || !Betatesterregeln.DarfSehen(Rolle)) return;
        var text = BetaAntworttext.Trim();
        // The trimmed answer must have at least two characters. A single "a" is refused with the
        // empty-answer message.
        if (text.Length < 2) { BetaAntwortfehler = "Die Antwort ist leer."; return; }
        Fehler = ""; Meldung = "";
        try
        {
            // The reply dialog closes only on success. An ApiException is shown in
            // BetaAntwortfehler and the dialog stays open.
            await _api.BetatesterFeedbackAntwortenAsync(zeile.Id, text);
            BetaAntwortStern = null;
            Meldung = $"Antwort an {BetaOffeneKarte?.Name ?? zeile.Wer} geschickt.";
            await NachBetaEingriffAsync();
        }
        catch (ApiException fehler) { BetaAntwortfehler = fehler.Message; }
    }

    [RelayCommand]
    private async Task BetatesterRolleAnstossenAsync()
    {
        if (BetaOffeneKarte is not { } karte || !DarfBetatesterEingreifen) return;
        Fehler = ""; Meldung = "";
        try
        {
            // The card's current IstAktiv is sent along with the user. Afterwards only the profile
            // is reloaded, not the list.
            await _api.BetatesterRolleAnstossenAsync(karte.UserId, karte.IstAktiv);
            Meldung = "Der Bot holt sich das beim nächsten Durchlauf.";
            await LadeBetatesterprofilAsync(karte.UserId);
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    public string BetaRegelzeile
    {
        get
        {
            // The stored times are treated as UTC and shown in local time as "dd.MM. HH:mm". A
            // missing time becomes "noch keine" or "offen".
            var letzter = BetatesterEinstellungen?.LetzterLaufAm is { } letzterLauf
                ? DateTime.SpecifyKind(letzterLauf, DateTimeKind.Utc).ToLocalTime().ToString("dd.MM. HH:mm")
                : "noch keine";
            var naechster = BetatesterEinstellungen?.NaechstePruefungAm is { } naechstePruefung
                ? DateTime.SpecifyKind(naechstePruefung, DateTimeKind.Utc).ToLocalTime().ToString("dd.MM. HH:mm")
                : "offen";
            return $"Letzte Prüfung {letzter}, nächste {naechster}. Die Uhr zählt ab der letzten Sterne-Bewertung, bei neuen Testern ab Aufnahme.";
        }
    }

    // ----- Die Grenzen selbst setzen -----

    private void UebernimmBetatesterEinstellungenInFormular(Betatestereinstellungen einst)
    {
        // Each number becomes text because the form fields hold strings.
        BetatesterEinstMindestAuftraege = einst.MindestAuftraege.ToString();
        BetatesterEinstMindestKontoTage = einst.MindestKontoTage.ToString();
        BetatesterEinstSperreNachAblehnungTage = einst.SperreNachAblehnungTage.ToString();
        BetatesterEinstEntzugNachTagenOhneBewertung =
            einst.EntzugNachTagenOhneBewertung.ToString();
        BetatesterEinstWarnungAbTagen = einst.WarnungAbTagen.ToString();
    }

    [RelayCommand]
    private async Task OeffneBetatesterEinstellungenAsync()
    {
        if (!DarfBetatesterEingreifen) return;
        BetaRegelfehler = "";
        try
        {
            // The settings are fetched again before opening, so the form always starts from the
            // server's values and discards edits left from an earlier opening.
            var einst = await _api.BetatesterEinstellungenAsync();
            BetatesterEinstellungen = einst;
            UebernimmBetatesterEinstellungenInFormular(einst);
            BetatesterEinstellungenOffen = true;
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    [RelayCommand]
    private void SchliesseBetatesterEinstellungen()
    {
        BetatesterEinstellungenOffen = false;
    }
}
