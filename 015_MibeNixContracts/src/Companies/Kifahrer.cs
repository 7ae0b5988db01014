namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Fahrer, den die Jobagentur eingestellt hat, wie er im Unternehmen steht. Ein Fahrer
/// ohne zugewiesenen LKW fährt nichts, er wartet aufs Zuweisen im Fuhrpark.
/// </summary>
public sealed partial record Kifahrer(
    int UserId,
    string Name,
    int Erfahrung,
    int Schadensneigung,
    decimal Monatsbrutto,
    string Fahrzeug,
    bool Unterwegs,
    string Ziel,
    DateTime? AnkunftUtc,
    string? Wartegrund = null,
    DateTime? WartetBisUtc = null,
    string? Start = null,
    DateTime? BeginnUtc = null,
    double Km = 0,
    string? Fracht = null,
    DateTime? WartetSeitUtc = null,
    int Touren = 0)
{
    /// <summary>
    /// Der Fahrer hat keinen LKW zugewiesen und wartet im Fuhrpark darauf, einen zu bekommen.
    /// </summary>
    public bool OhneLkw => !Unterwegs && Fahrzeug.Length == 0;

    /// <summary>
    /// Der Fahrer hat einen LKW, ist nicht unterwegs und nicht pausiert. Er ist verfügbar.
    /// </summary>
    public bool Wartet => !Unterwegs && !OhneLkw && !Pausiert;

    /// <summary>
    /// Der Fahrer hat einen LKW und macht nach einer Tour Pause, bis <see cref="WartetBisUtc"/>.
    /// </summary>
    public bool Pausiert => !Unterwegs && !OhneLkw && WartetBisUtc > DateTime.UtcNow;

    /// <summary>Start und Ziel der Fahrt sind bekannt.</summary>
    public bool HatStrecke => !string.IsNullOrEmpty(Start) && !string.IsNullOrEmpty(Ziel);

    /// <summary>
    /// Die Erfahrung in klaren Worten, wie der Spieler sie braucht.
    /// </summary>
    public string Erfahrungstext => Jobagenturregeln.Erfahrungstext(Erfahrung);

    /// <summary>
    /// Die Neigung zu Schäden in klaren Worten, wie der Spieler sie braucht.
    /// </summary>
    public string Fahrstiltext => Jobagenturregeln.Fahrstiltext(Schadensneigung);

    /// <summary>
    /// Der geforderte Monatslohn in klaren Worten, wie der Spieler ihn braucht.
    /// </summary>
    public string Lohntext => Jobagenturregeln.Lohntext(Monatsbrutto);

    /// <summary>
    /// Was der Fahrer gerade tut, in klaren Worten, wie die Fuhrparkliste es braucht.
    /// </summary>
    public string Zustandstext => Unterwegs
        ? Anzeigetext.Text("Unterwegs nach {0}, Ankunft {1:HH:mm} Uhr",
            Ziel, AnkunftUtc?.ToLocalTime())
        : Fahrzeug.Length > 0
            ? Wartegrund is { Length: > 0 } grund
                ? WartetBisUtc is { } fahrenAb
                    ? Anzeigetext.Text("{0} bis {1:HH:mm} Uhr", grund, fahrenAb.ToLocalTime())
                    : grund
                : Anzeigetext.Text("Wartet auf eine Fahrt")
            : Anzeigetext.Text("Ohne LKW, bitte im Fuhrpark zuweisen");
}

/// <summary>
/// Was ein Anwerber des Spielers auf der Jobagentur sieht: die offenen Bewerbungen ebenso wie
/// die Fahrer, die er bereits beschäftigt, dazu das Guthaben und ob die KI gesperrt ist.
/// </summary>
public sealed record Jobagenturblatt(
    IReadOnlyList<Kibewerber> Bewerber,
    IReadOnlyList<Kifahrer> Fahrer,
    decimal Guthaben,
    bool KiGesperrt = false);

/// <summary>
/// Der Wunsch, eine Bewerbung der KI anzunehmen.
/// </summary>
public sealed record Einstellungswunsch(
    int BewerberId);
