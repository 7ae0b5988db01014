namespace MibeNix.Contracts.Updates;

/// <summary>Was die Prüfung auf ein Update ergibt.</summary>
public enum Updatelage
{
	Nichts,
	NeuereVersion,
	NeuerStand,
	ErstMerken,

	Angeboten = NeuereVersion,
	EigenerFuehrung = NeuerStand,
}
