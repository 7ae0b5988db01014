/*
 * Ticket holds one ticket's stored data plus the full message history in Verlauf, and derives
 * everything the inbox, cards and drawers display from it. Its board column comes from Zustand and
 * BearbeiterId through Ticketregeln.Spalte, and most flags and texts build on that column. Nothing
 * derived is cached: each property is recomputed on every read. The wait properties read the
 * current clock, so two reads can disagree.
 */
using System.Text.Json.Serialization;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Ticket, wie es das Postfach, die Karten und die Schubladen zeigen.
/// </summary>
public sealed class Ticket
{
   public int Id { get; init; }
   public int UserId { get; init; }
   public string? Spedition { get; init; }
   public string Ersteller { get; init; } = "";
   public string Betreff { get; init; } = "";
   public string Fassung { get; init; } = "";
   /// <summary>die alte Beschriftung: offen, in Arbeit, geschlossen.</summary>
   public Ticketzustand Zustand { get; init; }
   public DateTime Erstellt { get; init; }
   public DateTime Geaendert { get; init; }
   public int Nachrichten { get; init; }
   public int ZuletztVomTeam { get; init; }
   public DateTime? LetzteNachricht { get; init; }
   public int? BearbeiterId { get; init; }
   public string? Bearbeiter { get; init; }
   public int TeamNachrichten { get; init; }
   public int AufBeta { get; init; }
   public IReadOnlyList<Ticketnachricht> Verlauf { get; init; } = Array.Empty<Ticketnachricht>();

   /// <summary>
   /// Stored state Offen gives Neu without an assignee and InArbeit with one, while stored state
   /// InArbeit maps to the WartetAufFahrer column, not to the InArbeit column.
   /// </summary>
   public Ticketspalte Spalte => Ticketregeln.Spalte(Zustand, BearbeiterId);
   public string Spaltenname => Ticketregeln.Spaltenname(Spalte);
   public bool IstNeu => Spalte == Ticketspalte.Neu;
   public bool IstInArbeit => Spalte == Ticketspalte.InArbeit;
   public bool IstBeiFahrer => Spalte == Ticketspalte.WartetAufFahrer;
   public bool IstGeloest => Spalte == Ticketspalte.Geloest;
   public bool IstBeta => AufBeta != 0;
   public bool HatBearbeiter => !string.IsNullOrEmpty(Bearbeiter);
   public string Kuerzel => Ticketregeln.Kuerzel(Bearbeiter);
   public bool NeueAntwort => Ticketregeln.HatNeueAntwort(Spalte, WartetAufTeam, TeamNachrichten);

   /// <summary>
   /// Counted from the last message, or from creation when no message exists; Erstellt is taken as
   /// UTC here, as ErstelltOrt also does.
   /// </summary>
   public TimeSpan Wartezeit => DateTime.UtcNow - (LetzteNachricht ?? Erstellt);
   /// <summary>
   /// The clock is only shown in Neu and In Arbeit, and only while the team owes an answer.
   /// </summary>
   public bool ZeigtWartezeit => (Spalte is Ticketspalte.Neu or Ticketspalte.InArbeit) && WartetAufTeam;
   public string Wartekurz => Ticketregeln.Wartekurz(Wartezeit);
   /// <summary>
   /// When ZeigtWartezeit holds, exactly one of the three colour flags is true; for example, 2
   /// hours of waiting gives Laenger, so only WartetGelb is true.
   /// </summary>
   public bool WartetGruen => ZeigtWartezeit && Ticketregeln.Stufe(Wartezeit) == Ticketwartestufe.Frisch;
   public bool WartetGelb => ZeigtWartezeit && Ticketregeln.Stufe(Wartezeit) == Ticketwartestufe.Laenger;
   public bool WartetRot => ZeigtWartezeit && Ticketregeln.Stufe(Wartezeit) == Ticketwartestufe.Lange;

   public string Kartentitel => Nummer + " " + Betreff;
   public string Kartenzeile => string.IsNullOrEmpty(Spedition) ? Ersteller : Ersteller + " · " + Spedition;
   public string Schubladenkopf => Nummer + " · " + Spaltenname;
   public string Schubladenzeile => HatBearbeiter ? Kartenzeile + " · bei " + Bearbeiter : Kartenzeile;

   /// <summary>
   /// Any nonzero ZuletztVomTeam counts as the team having written last.
   /// </summary>
   public bool WartetAufTeam => ZuletztVomTeam == 0;
   public string Wartetext => "wartet auf Team " + Lageregeln.Alter(LetzteNachricht ?? Erstellt, DateTime.UtcNow);

   public string Zustandsname => Zustand switch
   {
      Ticketzustand.InArbeit => Anzeigetext.Text("In Arbeit"),
      Ticketzustand.Geschlossen => Anzeigetext.Text("Geschlossen"),
      _ => Anzeigetext.Text("Offen")
   };

   public bool IstOffen => Zustand != Ticketzustand.Geschlossen;
   /// <summary>
   /// SpecifyKind marks the stored value as UTC first, so ToLocalTime converts it even if it
   /// arrived with an unspecified kind.
   /// </summary>
   public DateTime ErstelltOrt => DateTime.SpecifyKind(Erstellt, DateTimeKind.Utc).ToLocalTime();
   public DateTime GeaendertOrt => DateTime.SpecifyKind(Geaendert, DateTimeKind.Utc).ToLocalTime();

   public string Untertitel
   {
      get
      {
         var spedition = string.IsNullOrEmpty(Spedition) ? "" : Spedition + " · ";
         // An empty Fassung or Spedition drops its segment along with its separator.
         var fassung = Fassung.Length > 0 ? Anzeigetext.Text(" · Fassung {0}", Fassung) : "";
         return Anzeigetext.Text("{0}{1}{2} · Nummer {3}", spedition, Ersteller, fassung, Id);
      }
   }

   public string Zeilenzahl => Nachrichten == 1
      ? Anzeigetext.Text("1 Nachricht")
      : Anzeigetext.Text("{0} Nachrichten", Nachrichten);

   /// <summary>
   /// Pads to at least four digits: Id 7 gives "#0007" and Id 12345 gives "#12345".
   /// </summary>
   public string Nummer => $"#{Id:0000}";
   /// <summary>
   /// DuBistDran and WartetSichtbar never hold together, and both are false for a closed ticket.
   /// </summary>
   public bool DuBistDran => IstOffen && !WartetAufTeam;
   public bool WartetSichtbar => IstOffen && WartetAufTeam;
   public string Wartesatz => "Wartet auf Team " + Lageregeln.Alter(LetzteNachricht ?? Erstellt, DateTime.UtcNow);
   public string Zeitkurz => Postfachregeln.Zeitkurz(GeaendertOrt, DateTime.Now);

   public string Abschrift
   {
      get
      {
         // The transcript starts with the subject and the subtitle. Each message adds a blank line
         // and a header with its local time, then its trimmed text and an image marker where
         // present.
         var zeilen = new List<string> { Betreff, Untertitel };
         foreach (var nachricht in Verlauf)
         {
            zeilen.Add("");
            zeilen.Add($"{nachricht.Kopf} · {nachricht.Ortszeit:dd.MM. HH:mm}");
            if (nachricht.HatText) zeilen.Add(nachricht.Text.Trim());
            if (nachricht.HatBild) zeilen.Add(Anzeigetext.Text("[Bild]"));
         }
         return string.Join(Environment.NewLine, zeilen);
      }
   }
}
