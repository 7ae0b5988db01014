using System.Collections.Generic;
using System.Threading;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels
{
    #nullable enable

    public sealed partial class AdminpanelViewModel
    {
        #region Änderungen
        // Startet für jede neue Meldung eine Uhr, die sie nach `Meldungsdauer` wieder ausblendet.
        // Bedeutung: Eine leere Meldung hält nur die laufende Uhr an.
        partial void OnMeldungChanged(string value)
        {
            // Cancelling the previous timer first keeps an older message's delay from clearing a
            // newer message early.
            _meldungsuhr?.Cancel();

            if (value.Length == 0)
            {
                return;
            }

            // The field keeps the current source so the next change can cancel it; the local copy
            // ties this callback's token to this message only.
            var uhr = _meldungsuhr = new CancellationTokenSource();

            BlendeAusAsync(Meldungsdauer, uhr.Token, () => Meldung = "");
        }

        // Merkt die Auswahl, leert Fehler und Meldung und lädt den gewählten Bereich.
        partial void OnBereichChanged(Adminbereich value)
        {
            // The selection is stored before anything is cleared or loaded; clearing the message
            // here also stops its hide timer.
            MerkeAuswahl();
            Fehler = "";
            Meldung = "";
            LadeBereichAsync();
        }

        // Sucht in der Rangliste neu.
        partial void OnRangsucheChanged(string value)
        {
            SucheRangGleichAsync();
        }

        // Öffnet die Trefferliste und sucht neu.
        partial void OnSucheChanged(string value)
        {
            // The hit list opens before searching so results appear without a separate open step.
            TrefferOffen = true;
            SucheGleichAsync();
        }

        // Baut die Akte zum gewählten Steckbrief; ohne Steckbrief gibt es keine Akte.
        partial void OnSteckbriefChanged(Benutzersteckbrief? value)
        {
            Akte = value is null ? null : new Benutzerakte(value, Rolle);
        }

        // Meldet den geänderten Text der Buchungsschaltfläche.
        partial void OnFinanzbuchungenChanged(IReadOnlyList<string> value)
        {
            // The button text is derived from the bookings, so it needs its own change
            // notification when the list is replaced.
            OnPropertyChanged(nameof(Buchungsknopftext));
        }

        // Füllt die Tickets nach dem neuen Filter.
        partial void OnTicketfilterChanged(Ticketfilter value)
        {
            FuelleTickets();
        }

        // Leert den Verlauf und baut ihn für das geöffnete Ticket neu auf.
        partial void OnOffenesTicketChanged(Ticket? value)
        {
            // The history is cleared before the null check, so closing the ticket also empties the
            // view.
            Verlauf.Clear();

            if (value is not null)
            {
                BaueVerlaufAsync(value);
            }
        }

        // Verwirft die offene Ablehnung und füllt die Anträge des Reiters.
        partial void OnAntragsreiterChanged(Antragsreiter value)
        {
            // A pending rejection belongs to the previous tab and is dropped before the requests
            // of the new tab are shown.
            AbzulehnenderAntrag = null;
            FuelleAntraege();
        }

        // Lädt den Verlauf des gewählten Antrags, sofern er nicht schon geladen ist.
        partial void OnGewaehlterAntragChanged(Namensantrag? value)
        {
            // Comparing with the id whose history is already loaded skips a reload when the same
            // request is selected again.
            if (value is null || value.Id == _verlaufFuer)
            {
                return;
            }

            LadeAntragsverlaufAsync(value);
        }

        // Zeigt die Ankündigungen mit oder ohne Archiv.
        partial void OnAnkuendigungsarchivOffenChanged(bool value)
        {
            ZeigeAnkuendigungen();
        }

        // Prüft die Ankündigung für den neuen Schritt.
        partial void OnAnkuendigungsschrittChanged(int value)
        {
            AktualisiereAnkuendigungspruefung();
        }

        // Bricht die laufende Speditionssuche ab und startet eine verzögerte neue.
        // Bedeutung: Unter zwei Zeichen wird nur die Trefferliste geleert.
        partial void OnSpeditionSuchtextChanged(string value)
        {
            // Cancelling before the length check also stops a pending search when the text becomes
            // too short, so stale hits cannot arrive after the list was cleared.
            _speditionSucheAbbrechen?.Cancel();

            // Trimming means whitespace alone never starts a search, and one visible character
            // only clears the hit list.
            if (value.Trim().Length < 2)
            {
                SpeditionTreffer.Clear();
                return;
            }

            // Every keystroke gets a fresh source, so only the search started by the latest text
            // survives the delay.
            var abbruch = new CancellationTokenSource();
            _speditionSucheAbbrechen = abbruch;
            SucheSpeditionVerzoegertAsync(abbruch.Token);
        }

        // Lädt die Auswertung der gewählten Umfrage.
        partial void OnGewaehlteUmfrageChanged(Umfragezeile value)
        {
            LadeAuswertungAsync(value);
        }

        // Füllt das Umfragebrett aus der neuen Auswertung.
        partial void OnAuswertungChanged(Umfrageauswertung value)
        {
            FuelleUmfragebrett();
        }

        // Überträgt die Handystufe in die Funktionsakte.
        partial void OnHandystufeChanged(Handystufe value)
        {
            Funktionsakte.Handystufe = value;
        }

        // Sucht in den Fahrten neu.
        partial void OnFahrtenSuchtextChanged(string value)
        {
            SucheFahrtenGleichAsync();
        }

        // Lädt das Datenblatt der gewählten Tabelle.
        partial void OnGewaehlteDatenbanktabelleChanged(Tabellenzeile value)
        {
            LadeDatenblattAsync();
        }

        // Sucht im Datenblatt neu.
        partial void OnDatenbanksucheChanged(string value)
        {
            SucheDatenblattGleichAsync();
        }

        // Zeigt die Felder der gewählten Datenzeile.
        partial void OnGewaehlteDatenzeileChanged(Datenblattzeile? value)
        {
            // Clearing first means a deselected row never leaves the previous row's fields
            // visible.
            Datenfelder.Clear();

            // Without a loaded data sheet there are no fields to take, so the list stays empty
            // even when a row is selected.
            if (value is null || Datenblatt is null)
            {
                return;
            }

            foreach (var feld in Datenbankregeln.Felder(Datenblatt, value.Index))
            {
                Datenfelder.Add(feld);
            }
        }

        // Lädt das Protokoll für den neuen Bereich.
        partial void OnGewaehlterProtokollbereichChanged(Protokollwahl<Protokollbereich> value)
        {
            LadeProtokollAsync();
        }

        // Lädt das Protokoll für den neuen Zeitraum.
        partial void OnGewaehlterProtokollzeitraumChanged(Protokollwahl<Protokollzeitraum> value)
        {
            LadeProtokollAsync();
        }

        // Lädt das Protokoll für die neue Person, nicht aber bei der ersten Auswahl.
        partial void OnGewaehlteProtokollpersonChanged(Protokollperson? oldValue, Protokollperson? newValue)
        {
            // The first assignment from null does not reload, so setting the initial person does
            // not start a second protocol load.
            if (oldValue is null)
            {
                return;
            }

            LadeProtokollAsync();
        }

        // Sucht im Protokoll neu.
        partial void OnProtokollsucheChanged(string value)
        {
            SucheProtokollGleichAsync();
        }

        // Lädt die Fahrten nach dem neuen Filter.
        partial void OnFahrtenfilterChanged(Fahrtenfilter value)
        {
            LadeFahrtenAsync();
        }

        // Lädt die Akte der gewählten Fahrt, sofern sie nicht schon geladen ist.
        partial void OnGewaehlteFahrtChanged(Adminfahrt? value)
        {
            // The same id check as for requests avoids reloading the record of the trip already
            // shown.
            if (value is null || value.Id == _fahrtakteFuer)
            {
                return;
            }

            LadeFahrtakteAsync(value.Id);
        }

        // Zeigt die Speditionen nach Suchtext, Filter und Sortierung.
        partial void OnSpeditionenSuchtextChanged(string value)
        {
            ZeigeSpeditionen();
        }

        partial void OnSpeditionsfilterChanged(string value)
        {
            ZeigeSpeditionen();
        }

        partial void OnSpeditionssortierungChanged(string value)
        {
            ZeigeSpeditionen();
        }

        // Zeigt die Kasse nach Art, Kategorie und Suchtext.
        partial void OnKasseArtChanged(string value)
        {
            ZeigeKasse();
        }

        partial void OnKasseKategorieChanged(string value)
        {
            ZeigeKasse();
        }

        partial void OnKasseSuchtextChanged(string value)
        {
            ZeigeKasse();
        }

        // Zeigt den Fuhrpark nach Filter und Niederlassung.
        partial void OnFuhrparkFilterChanged(string value)
        {
            ZeigeFuhrpark();
        }

        partial void OnFuhrparkNiederlassungChanged(int? value)
        {
            ZeigeFuhrpark();
        }
        #endregion
    }
}
