namespace MibeNix.Contracts.Companies;

/// <summary>Der Zustand eines Tickets, wie er gespeichert ist.</summary>
public enum Ticketzustand
{
    Offen,
    InArbeit,
    Geschlossen,
}

/// <summary>Die Spalte der Ticketübersicht, von links nach rechts.</summary>
public enum Ticketspalte
{
    Neu,
    InArbeit,
    WartetAufFahrer,
    Geloest,
}

/// <summary>Die älteren Namen der Spalten, ohne eigenen Wert, damit jede Spalte nur einmal erscheint.</summary>
public static class Ticketspaltennamen
{
    extension(Ticketspalte)
    {
        public static Ticketspalte Bearbeitung => Ticketspalte.InArbeit;
        public static Ticketspalte Aufgeschoben => Ticketspalte.WartetAufFahrer;
        public static Ticketspalte Erledigt => Ticketspalte.Geloest;
    }
}

/// <summary>Wie lange ein Ticket schon auf das Team wartet.</summary>
public enum Ticketwartestufe
{
    Frisch,
    Laenger,
    Lange,
}
