using System;
using System.Collections.Generic;
using System.Linq;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Contracts.Ziele
{
    /// <summary>Das Ziel eines Spiels mit den Lieferungen, die es bisher eingespielt haben.</summary>
    /// <param name="Ziel">Ziel, Bonus und Frist aus dem Chat.</param>
    /// <param name="Beitraege">Alle Beiträge, absteigend, mit dem Namen, wie ihn die Lieferungen tragen.</param>
    /// <param name="EigenerBeitragCents">Der Beitrag des eigenen Profils, notfalls 0, bis der Zähler ihn meldet.</param>
    public sealed record Zieltafel(
        Speditionsziel Ziel,
        IReadOnlyList<Zielbeitrag> Beitraege,
        long EigenerBeitragCents)
    {
        /// <summary>Die Zahl für die Überschrift und als Schlüssel.</summary>
        public string Spiel => Ziel.Spielkurz;

        /// <summary>Der ausgeschriebene Name, zur Anzeige.</summary>
        public string Spielname => Waehrung.Klarname(Ziel.Spiel);

        /// <summary>Der eigene Beitrag in Ziel-Einheit.</summary>
        public decimal EigenerBeitrag => EigenerBeitragCents / 100m;

        /// <summary>Der eigene Beitrag mit Einheit, als Text, auch da, wo es noch nichts zu sehen gibt.</summary>
        public string EigenerBeitragstext => $"{EigenerBeitrag:N0} {Ziel.Einheit}";

        /// <summary>Wie viele Kilometer die Beiträge insgesamt zusammengefahren haben.</summary>
        public decimal Kilometer => Beitraege.Sum(b => b.Km);

        /// <summary>Die Kilometer der Sammlung als Text.</summary>
        public string Kilometertext => Anzeigetext.Text("{0:N0} km gefahren", Kilometer);

        /// <summary>Was der eigene Beitrag einbringt, wenn das Ziel voll wird.</summary>
        public string Vorschau
        {
            get
            {
                // With no bonus the preview stays empty, even when the player has already
                // contributed.
                if (Ziel.Bonusart == Bonusart.Keiner)
                    return "";
                // The expected bonus is shown only once the own contribution is above 0; before
                // that the player gets an invitation to join.
                return EigenerBeitragCents > 0
                    ? Anzeigetext.Text("Wenn das Ziel voll wird, bekommst du {0:N0} {1}",
                        Erwarteter, Ziel.Zeichen)
                    : Anzeigetext.Text("Fahr mit, dann bekommst du auch etwas ab.");
            }
        }

        /// <summary>Der eigene Platz in der Tafel als Text; leer, wenn noch kein eigener Beitrag darin steht.</summary>
        public string Platztext(int userId)
        {
            // A missing own entry gives a null index, so "+ 1" stays null and "?? 0" turns it into
            // 0, which falls through to the empty text. The place follows list order, so the third
            // entry reads as place 3 only while the contributions stay sorted descending.
            var platz = Beitraege.Select((b, i) => new { b, i }).FirstOrDefault(x => x.b.UserId == userId)?.i + 1 ?? 0;
            return platz switch
            {
                1 => Anzeigetext.Text("Du liegst vorn"),
                2 => Anzeigetext.Text("Du liegst auf Platz 2"),
                3 => Anzeigetext.Text("Du liegst auf Platz 3"),
                _ when platz > 0 => Anzeigetext.Text("Du liegst auf Platz {0}", platz),
                _ => "",
            };
        }

        /// <summary>Die Tafel mit den Anteilen am Spitzenplatz.</summary>
        /// <param name="userId">Der eigene Zähler, damit die eigene Zeile sich abhebt.</param>
        public IReadOnlyList<Zielrang> Rangliste(int userId)
        {
            // Max throws on an empty list, so an empty table uses 0 as the top value instead.
            var spitze = Beitraege.Count == 0 ? 0 : Beitraege.Max(b => b.Cents);
            // A top value of 0 or less gives every bar a share of 0 instead of dividing by it.
            // Otherwise the share is clamped to 0..1; for example, 5000 cents against a top of
            // 20000 gives 0.25.
            return Beitraege
                .Select((b, i) => new Zielrang(
                    i + 1,
                    b.Name,
                    b.Km,
                    b.Betrag,
                    spitze <= 0 ? 0 : Math.Clamp((double)b.Cents / spitze, 0, 1),
                    b.UserId == userId,
                    Ziel.InKilometern,
                    Ziel.Zeichen))
                .ToList();
        }

        /// <summary>Der Bonus, den der eigene Beitrag nach den Regeln des Ziels erwarten lässt.</summary>
        public decimal Erwarteter => Zielregeln.Bonus(Ziel.Bonusart, Ziel.Bonuswert, EigenerBeitragCents, Beitraege.Sum(b => Math.Max(0L, b.Cents)), Ziel.Art) / 100m;
    }
}
