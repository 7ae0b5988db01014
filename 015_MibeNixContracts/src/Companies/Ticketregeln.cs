/*
 * Ticketregeln gathers the limits and pure static rules behind driver tickets. It maps stored
 * state to board column and back, steps between neighbouring columns, grades waiting time and
 * formats it briefly, and builds initials. It also validates subjects, texts and image file names,
 * and derives a subject from the first line of a text. No method keeps state, so every result
 * depends only on its arguments.
 */
using System.Text.Json.Serialization;

namespace MibeNix.Contracts.Companies;

public record Ticketwunsch(string Betreff, string Text);
public record Ticketantwort(string Text, bool Schliessen);
public record Ticketspaltenwunsch(Ticketspalte Spalte);
public record Ticketnachschub(string Text);

public record Bruecknachricht(string Schluessel, int TicketId, string Absender, string Text);

/// <summary>Die Regeln eines Fahrertickets, die Übernahme genauso wie die Website.</summary>
public static class Ticketregeln
{
   public const int BetreffMindestens = 3;
   public const int BetreffHoechstens = 140;
   public const int TextMindestens = 5;
   public const int TextHoechstens = 4000;
   public const int BetreffAusTextLaenge = 60;
   public const int BildHoechstensBytes = 6 * 1024 * 1024;
   public const int HoechsteOffene = 3;
   public const int Hoechstzahl = 60;
   public static readonly TimeSpan AutomatischZuNach = TimeSpan.FromDays(3);
   public static readonly TimeSpan GeloestSichtbar = TimeSpan.FromDays(1);
   public static readonly TimeSpan GelbAb = TimeSpan.FromHours(1);
   public static readonly TimeSpan RotAb = TimeSpan.FromHours(4);
   public static readonly string[] Bildendungen = new[] { ".png", ".jpg", ".jpeg" };

   public static bool DarfBeantworten(Systemrolle rolle) => rolle != Systemrolle.Keiner;

   /// <summary>
   /// "Gelöst" heißt nur, dass das Ticket geschlossen ist, nicht dass das Problem
   /// des Fahrers gelöst ist.
   /// </summary>
   public static Ticketspalte Spalte(Ticketzustand zustand, int? bearbeiterId) => zustand switch
   {
      Ticketzustand.InArbeit => Ticketspalte.WartetAufFahrer,
      Ticketzustand.Geschlossen => Ticketspalte.Geloest,
      _ => bearbeiterId is null ? Ticketspalte.Neu : Ticketspalte.InArbeit
   };

   /// <summary>
   /// Neu and InArbeit both map back to Offen, because the difference between them lives only in
   /// BearbeiterId. A round trip from column to state and back therefore depends on the assignee.
   /// </summary>
   public static Ticketzustand Zustand(Ticketspalte spalte) => spalte switch
   {
      Ticketspalte.WartetAufFahrer => Ticketzustand.InArbeit,
      Ticketspalte.Geloest => Ticketzustand.Geschlossen,
      _ => Ticketzustand.Offen
   };

   public static string Spaltenname(Ticketspalte spalte) => spalte switch
   {
      Ticketspalte.InArbeit => "In Arbeit",
      Ticketspalte.WartetAufFahrer => "Wartet auf Fahrer",
      Ticketspalte.Geloest => "Gelöst",
      _ => "Neu"
   };

   /// <summary>
   /// The explanations write 3 days and one day as literal text, so changing AutomatischZuNach or
   /// GeloestSichtbar leaves these sentences unchanged.
   /// </summary>
   public static string Spaltenerklaerung(Ticketspalte spalte) => spalte switch
   {
      Ticketspalte.InArbeit => "Jemand aus dem Team kümmert sich. Antwortet der Fahrer, kommt das Ticket hierher zurück, zu derselben Person.",
      Ticketspalte.WartetAufFahrer => "Wir haben geantwortet. Nach 3 Tagen ohne Antwort schließt es von selbst.",
      Ticketspalte.Geloest => "Geschlossen. Bleibt einen Tag stehen, dann ist es weg.",
      _ => "Noch niemand hat es übernommen. Oben das älteste."
   };

   /// <summary>Die Schublade springt links und rechts nur bis zum Rand, nicht herum.</summary>
   public static Ticketspalte? Links(Ticketspalte spalte) => spalte == Ticketspalte.Neu ? null : spalte - 1;
   /// <summary>
   /// Links and Rechts step the enum value by one, so they assume Neu through Geloest are declared
   /// in board order.
   /// </summary>
   public static Ticketspalte? Rechts(Ticketspalte spalte) => spalte == Ticketspalte.Geloest ? null : spalte + 1;

   /// <summary>Der Pfeil, damit man nicht alle Karten einzeln öffnen muss. Nur in "Neu"/"In Arbeit".</summary>
   public static bool HatNeueAntwort(Ticketspalte spalte, bool wartetAufTeam, int teamNachrichten)
      => (spalte is Ticketspalte.Neu or Ticketspalte.InArbeit) && wartetAufTeam && teamNachrichten > 0;

   /// <summary>die Stufe, die die Ansicht färbt: ab 1 Stunde, ab 4 Stunden.</summary>
   public static Ticketwartestufe Stufe(TimeSpan wartet)
      => wartet >= RotAb ? Ticketwartestufe.Lange
       : wartet >= GelbAb ? Ticketwartestufe.Laenger
       : Ticketwartestufe.Frisch;

   public static string Wartekurz(TimeSpan wartet)
   {
      // 50 hours gives "2 Tage", but 47 hours gives "47 Std." because whole days start at 2.
      // Thirty seconds, or a negative span, gives "1 Min." through Math.Max.
      if (wartet.TotalDays >= 2) return $"{(int)wartet.TotalDays} Tage";
      if (wartet.TotalHours >= 1) return $"{(int)wartet.TotalHours} Std.";
      return $"{Math.Max(1, (int)wartet.TotalMinutes)} Min.";
   }

   public static string Kuerzel(string? name)
   {
      // Takes the first two letters or digits of the whole string, not the initials of each word:
      // "ab cd" gives "AB". Null, empty or punctuation-only input gives "?".
      var buchstaben = (name ?? "").Where(char.IsLetterOrDigit).Take(2).ToArray();
      return buchstaben.Length > 0 ? new string(buchstaben).ToUpperInvariant() : "?";
   }

   /// <summary>Ein Betreff taugt, wenn er sagt worum es geht.</summary>
   public static bool BetreffTaugt(string? betreff)
   {
      var laenge = (betreff ?? "").Trim().Length;
      // Inclusive range on the trimmed length: 3 to 140 characters.
      return laenge is >= BetreffMindestens and <= BetreffHoechstens;
   }

   /// <summary>Die Nachricht hat mindestens fünf Zeichen.</summary>
   public static bool TextTaugt(string? text)
   {
      var laenge = (text ?? "").Trim().Length;
      // Length counts after trimming, so whitespace padding does not help reach five.
      return laenge is >= TextMindestens and <= TextHoechstens;
   }

   /// <summary>
   /// Die erste nicht leere Zeile, am Wort auf 60 Zeichen gekappt.
   /// </summary>
   public static string BetreffAus(string? text)
   {
      // Splitting on '\n' and then trimming also strips a trailing '\r', so CRLF text works too.
      var erste = (text ?? "").Split('\n').Select(z => z.Trim()).FirstOrDefault(z => z.Length > 0) ?? "";
      if (erste.Length <= BetreffAusTextLaenge) return erste;
      // For an 80-character line whose last space at or before index 60 is index 45, the result is
      // the first 45 characters plus "...". If that space sits at index 20 or lower, or there is
      // none (-1), the cut is a hard one at 60.
      var letzte = erste.LastIndexOf(' ', BetreffAusTextLaenge);
      return erste[..(letzte > 20 ? letzte : BetreffAusTextLaenge)].TrimEnd() + "...";
   }

   /// <summary>der Betreff leitet sich aus dem Text ab.</summary>
   public static string Betreffvorschau(string? text)
   {
      var betreff = BetreffAus(text);
      return betreff.Length == 0
         ? Anzeigetext.Text("Die erste Zeile wird zum Betreff.")
         : Anzeigetext.Text("Betreff wird: {0}", betreff);
   }

   /// <summary>
   /// From 3 open tickets upward the message always names the limit of 3, not the actual count.
   /// </summary>
   public static string Grenzsatz(int offen) => offen < HoechsteOffene
      ? Anzeigetext.Text("{0} von {1} offenen Tickets. Bilder kannst du direkt danach anhängen.", offen, HoechsteOffene)
      : Anzeigetext.Text("Du hast schon {0} offene Tickets. Ein neues geht, sobald eins geschlossen ist.", HoechsteOffene);

   public static bool NachrichtTaugt(string? text, bool mitBild)
      => mitBild ? (text ?? "").Trim().Length <= TextHoechstens : TextTaugt(text);

   public static bool BildtypTaugt(string? name)
   {
      var endung = (name ?? "").Trim().ToLowerInvariant();
      // The suffix is checked after lowercasing and trimming, so "Foto.PNG " passes; the file
      // content itself is not inspected.
      return Bildendungen.Any(e => endung.EndsWith(e, StringComparison.Ordinal));
   }
}
