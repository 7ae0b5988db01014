namespace MibeNix.Contracts.Finanzen;

/// <summary>Eine Buchung in der Finanzverlaufsanzeige, mit dem Namen des Absenders.</summary>
public sealed record Verlaufbuchung(
    int Id,
    long AmountCents,
    long BalanceCents,
    string Reference,
    string FromLabel,
    string Game,
    DateTime CreatedAt,
    string VonName)
{
    /// <summary>Als gewöhnliche Buchung; die übrigen Felder bleiben leer.</summary>
    public Buchung AlsBuchung() => new(Id, AmountCents, BalanceCents, Reference, FromLabel, Game, CreatedAt, null, null, null, null, null, null);
}
