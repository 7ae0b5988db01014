using MibeNix.Contracts.Companies;

namespace MibeNix.Spedition;

/// <summary>Ein Werkstattstandort und wie voll er ist (Kapitel 132) — die Ansicht, wenn mehr
/// Fahrzeuge zur selben Zeit zum Dienst gehen als der Ort Plätze hat.</summary>
public sealed record Werkstattplatzzeile(
    string Stadt,
    int Belegt,
    int Plaetze,
    Firmenart Art = Firmenart.Spedition)
{
    /// <summary>Ob der Ort als <b>Bus</b> geführt wird (Kapitel 155).</summary>
    public bool Busherkunft => Art == Firmenart.Busunternehmen;

    /// <summary>Was das Firmenschild des Ortes schreibt (Kapitel 155).</summary>
    public string Firmenschild => Busherkunft
        ? Uebersetzung.Text("Bus")
        : Uebersetzung.Text("Spedition");

    /// <summary>Ein Punkt je Werkstattplatz, auch die noch nicht belegten — so steht auf einen
    /// Blick da, wie voll der Standort noch ist.</summary>
    public bool[] Punkte => [.. Enumerable.Range(0, Plaetze).Select(stelle => stelle < Belegt)];

    /// <summary>
    /// The text shows the raw numbers, so an overfull site reads, for example, "5 von 4". Punkte
    /// makes exactly Plaetze dots, so in that case all 4 dots are filled and the fifth car has no
    /// dot. A negative Plaetze makes Enumerable.Range throw.
    /// </summary>
    public string Belegttext => Uebersetzung.Text("{0} von {1} Plätzen belegt", Belegt, Plaetze);
}
