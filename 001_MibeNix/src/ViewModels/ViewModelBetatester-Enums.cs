/*
 * Declares four plain enumerations without explicit values, so each member's underlying integer
 * follows its position, starting at zero.
 */
namespace MibeNix.ViewModels;

public enum BetatesterHauptreiter { Person, Aktivitaet, Verwaltung }
public enum BetatesterUnterreiter { Uebersicht, Bewerbungsverlauf, Discord, Sterne, Nutzung, Verlauf, Notizen }
public enum BetatesterFilter { Alle, OffeneBewerbungen, Aktiv, KurzVorEntzug, Deaktiviert, Abgelehnt }
public enum BetatesterSortierung { Neueste, Name, TageOhneBewertung }
