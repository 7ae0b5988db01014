using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Finanzen
{
    /// <summary>
    /// Eine der Karten auf der Kontowahl: ein Konto, das du wählen kannst.
    /// </summary>
    public sealed record Kontowahl(
        string Name,
        Kontoart Art,
        string? Spiel = null,
        Firmenart? Firma = null);

    /// <summary>
    /// Ein Stichtag auf der Monatswahl.
    /// Hier steht nur der Stichtag und seine Beschriftung.
    /// </summary>
    public sealed record Monatswahl(DateTime Monat, string Name);

    /// <summary>
    /// Kontokarte ist die Kachel auf der Kontowahl. Sie erbt von ObservableObject, weil der
    /// Stand erst nach dem Einlauf steht: Die Kachel wächst mit, sobald die Zahl kommt.
    /// </summary>
    public sealed partial class Kontokarte(Kontowahl wahl, string inhaber) : ObservableObject
    {
        public Kontowahl Wahl { get; } = wahl;

        public string Inhaber { get; } = inhaber;

        public string Art => IstBus ? Uebersetzung.Text("BUSUNTERNEHMEN")
            : Wahl.Art == Kontoart.Spedition ? Uebersetzung.Text("SPEDITIONSKONTO")
            : Uebersetzung.Text("PRIVATKONTO");

        public string Marke => IstBus ? Uebersetzung.Text("BUS") : Wahl.Spiel ?? "";

        /// <summary>Ob die Karte überhaupt ein Spiel kennt.</summary>
        public bool HatMarke => Wahl.Spiel is not null;

        /// <summary>Ob das Konto ein Busunternehmen ist.</summary>
        public bool IstBus => Wahl.Firma == Firmenart.Bus;
        /// <summary>
        /// The null check is needed as well as the normalised name, so a card with no game is never
        /// counted as ATS, whatever Normalisiere returns for null.
        /// </summary>
        public bool IstAts => Waehrung.Normalisiere(Wahl.Spiel) == "ATS" && Wahl.Spiel is not null;
        /// <summary>
        /// ETS is the fallback: any card with a game that is neither ATS nor a bus company.
        /// </summary>
        public bool IstEts => Wahl.Spiel is not null && !IstAts && !IstBus;

        public string Spielname => Wahl.Spiel is null ? Uebersetzung.Text("ETS2 und ATS") : Waehrung.Klarname(Wahl.Spiel);

        public bool Faecherbar { get; init; }

        [ObservableProperty] private int _ebene;
        [ObservableProperty] private int _rang;

        [ObservableProperty] private double _ruheversatz;

        [ObservableProperty] private double _ruheversatzY;

        /// <summary>Der Kontostand als Text, mit Währungszeichen.</summary>
        [ObservableProperty] private string _standtext = "";

        /// <summary>Die Iban, gekürzt.</summary>
        [ObservableProperty] private string _ibankurz = "";

        [ObservableProperty] private bool _gewaehlt;

        /// <summary>Stand, Währung und Iban aus einem Kontoauszug.</summary>
        public void Uebernimm(Kontoauszug auszug)
        {
            string? spiel = Wahl.Spiel;
            // The game's own total wins; without one, a card with no game shows the whole account
            // balance, and a game card sums its bookings whose game matches case-insensitively.
            decimal stand = auszug.SummeFuer(spiel)?.Stand
                ?? (spiel is null ? auszug.Kontostand
                    : auszug.Buchungen.Where(b => string.Equals(b.Game, spiel, StringComparison.OrdinalIgnoreCase)).Sum(b => b.Betrag));

            Standtext = $"{stand:N2} {Waehrung.Zeichen(spiel)}";
            // A card with no game shows the main IBAN; a game card shows that game's IBAN.
            Ibankurz = Kurz(spiel is null ? auszug.Iban : auszug.IbanFuer(spiel));
        }

        public static string Kurz(string? iban)
        {
            string jetzt = Ueberweisungsregeln.SaeubereIban(iban);
            // Only cleaned IBANs of at least 8 characters are shortened, e.g.
            // "DE89370400440532013000" becomes "DE89 •••• 3000"; shorter or empty values are shown
            // unchanged.
            return jetzt.Length >= 8 ? jetzt[..4] + " •••• " + jetzt[^4..] : jetzt;
        }
    }

    /// <summary>
    /// Ein Buchungstag auf dem Buchungsmonat.
    /// </summary>
    public sealed partial class Buchungstag : ObservableObject
    {
        public required DateTime Tag { get; init; }
        public required IReadOnlyList<Buchungszeile> Buchungen { get; init; }

        /// <summary>Jede Buchung des Tages, für Summen und Anzahl.</summary>
        public IReadOnlyList<Buchungszeile>? Ganzer { get; init; }
        public string Ueberschrift => Tag.ToString("dddd, dd.MM.yyyy");
        /// <summary>
        /// Totals and count use the whole day when Ganzer is set, even if Buchungen holds only the
        /// shown rows.
        /// </summary>
        public decimal Einnahmen => Zeitraeume.Einnahmen((Ganzer ?? Buchungen).Select(z => z.Buchung));
        public decimal Ausgaben => Zeitraeume.Ausgaben((Ganzer ?? Buchungen).Select(z => z.Buchung));
        public decimal Saldo => Einnahmen - Ausgaben;
        /// <summary>
        /// The currency sign comes from the first shown booking, so a day is assumed to hold one
        /// currency; an empty day falls back to the sign for no game.
        /// </summary>
        public string Zeichen => Buchungen.Count > 0 ? Buchungen[0].Buchung.Zeichen : Waehrung.Zeichen(null);
        public string Anzahltext => (Ganzer ?? Buchungen).Count == 1
            ? Uebersetzung.Text("1 Buchung")
            : Uebersetzung.Text("{0} Buchungen", (Ganzer ?? Buchungen).Count);

        /// <summary>Wird nach dem Auf- oder Zuklappen aufgerufen.</summary>
        public Action<Buchungstag>? Umgeklappt { get; set; }

        /// <summary>
        /// Offen and Winkel derive from Zu, so they are raised with it to keep the bindings
        /// current.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Offen))]
        [NotifyPropertyChangedFor(nameof(Winkel))]
        private bool _zu;

        public bool Offen => !Zu;

        /// <summary>
        /// Der Winkel als Pfad: offen nach unten, zu nach rechts.
        /// </summary>
        public string Winkel => Zu ? "M 9,6 L 15,12 L 9,18" : "M 6,9 L 12,15 L 18,9";

        [RelayCommand]
        private void Klapp()
        {
            Zu = !Zu;
            // Runs after the flag has changed, so the handler already sees the new state.
            Umgeklappt?.Invoke(this);
        }
    }

    /// <summary>Eine Buchung als Zeile, die sich aufklappen lässt.</summary>
    public sealed partial class Buchungszeile(Buchung buchung) : ObservableObject
    {
        public Buchung Buchung { get; } = buchung;

        /// <summary>Ob die Zeile aufklappt: nur bei Lohn.</summary>
        public bool Aufklappbar => Buchung.IstLohn;

        [ObservableProperty] private bool _offen;

        [RelayCommand]
        private void Klapp() { if (Aufklappbar) Offen = !Offen; }
    }

    /// <summary>Eine Gruppe von Abzügen.</summary>
    public sealed partial class Abzugsgruppenzeile(Abzugsgruppe gruppe, bool offen) : ObservableObject
    {
        public Abzugsgruppe Gruppe { get; } = gruppe;

        [ObservableProperty] private bool _offen = offen;

        [RelayCommand]
        private void Klapp() => Offen = !Offen;
    }
}
