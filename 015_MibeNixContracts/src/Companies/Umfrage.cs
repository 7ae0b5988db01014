namespace MibeNix.Contracts.Companies;

/// <summary>Wunsch, die aktuell geöffnete Umfrage einzuordnen.</summary>
/// <param name="Einordnung">Einordnung (siehe Umfrageeinordnung).</param>
public sealed record Umfrageeinordnungswunsch(Umfrageeinordnung Einordnung);

/// <summary>Ergebnis einer Umfrageeinordnung: die Id des beantworteten Tickets.</summary>
/// <param name="TicketId">Beantwortetes Ticket.</param>
public sealed record Umfrageticketergebnis(int TicketId);

/// <summary>Antwortfähige Umfrage.</summary>
/// <param name="Id">Umfrage-Id.</param>
/// <param name="Titel">Überschrift.</param>
/// <param name="Einleitung">Einleitungstext oder null.</param>
/// <param name="Fragen">Fragen der Umfrage.</param>
public sealed record Umfrage(int Id, string Titel, string? Einleitung, Umfragefrage[] Fragen);

/// <summary>Frage einer Umfrage.</summary>
/// <param name="Id">Frage-Id.</param>
/// <param name="Nummer">Position.</param>
/// <param name="Text">Fragetext.</param>
/// <param name="Art">Fragenart.</param>
public sealed record Umfragefrage(int Id, int Nummer, string Text, Umfragefrageart Art)
{
	/// <summary>True, wenn die Frage eine Sternebewertung verlangt (Art = Sterne).</summary>
	public bool IstSterne => Art == Umfragefrageart.Sterne;
}

/// <summary>Wunsch, Antworten auf eine Umfrage abzugeben.</summary>
/// <param name="Werte">Eine Wertzeile je beantworteter Frage.</param>
public sealed record Umfrageantwortwunsch(Umfragewert[] Werte);

/// <summary>Wert zu einer beantworteten Umfragefrage: Sternebewertung oder Freitext.</summary>
/// <param name="FrageId">Id der beantworteten Frage.</param>
/// <param name="Sterne">Sternebewertung oder null.</param>
/// <param name="Text">Freitext oder null.</param>
public sealed record Umfragewert(int FrageId, int? Sterne, string? Text);

/// <summary>Wunsch, eine Umfrage mit selbst gewählten Fragen anzulegen.</summary>
/// <param name="Titel">Überschrift.</param>
/// <param name="Einleitung">Einleitungstext oder null.</param>
/// <param name="Fragen">Fragen der Umfrage.</param>
public sealed record Umfragewunsch(string Titel, string? Einleitung, Umfragefragewunsch[] Fragen);

/// <summary>Frage einer selbst angelegten Umfrage.</summary>
/// <param name="Text">Fragetext.</param>
/// <param name="Art">Fragenart.</param>
public sealed record Umfragefragewunsch(string Text, Umfragefrageart Art);
