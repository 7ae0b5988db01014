namespace MibeNix.Contracts.Companies;

/// <summary>
/// Was für ein Auftrag geteilt wird – genau <em>eine</em> der IDs ist gesetzt.
/// Der Titel ist die Momentaufnahme des Auftrags.
/// </summary>
public sealed record Teilquelle(int? FahrauftragId, int? AngebotId, string Titel, Teilart Art,
    int? FahrzeugId = null);

/// <summary>
/// Eine geteilte Tour zwischen zwei Firmen einer Partnerschaft.
/// Anteile in % (0–100); <c>ErlaubteFahrer</c> der Fahrer-Schnappschuss;
/// <c>Standtext</c>/<c>KannAnnehmen</c>/<c>KannZurueckziehen</c> werden aus Stand und
/// Richtung abgeleitet, der Standtext über <c>Anzeigetext.Text(...)</c>.
/// </summary>
public sealed record GeteilteTour(int Id, int PartnerschaftId, int VonCompanyId, string VonName,
    int AnCompanyId, string AnName, Teilart Art, Teilstand Stand, string Titel,
    int AnteilPartnerProzent, Schadenzahler SchadenZahlt,
    IReadOnlyList<GeteilterFahrer> ErlaubteFahrer, int? FahrerId, string FahrerName,
    DateTime Erstellt, DateTime? Entschieden, bool Eingehend)
{
    /// <summary>Label-Code (<c>Anzeigetext.Text(...)</c>) des Standes – nicht der Enum-Name.</summary>
    public string Standtext => Stand switch
    {
        Teilstand.Angeboten => Anzeigetext.Text("Angeboten"),
        Teilstand.Angenommen => Anzeigetext.Text("Angenommen"),
        Teilstand.Abgelehnt => Anzeigetext.Text("Abgelehnt"),
        Teilstand.Zurueckgezogen => Anzeigetext.Text("Zurückgezogen"),
        Teilstand.Unterwegs => Anzeigetext.Text("Unterwegs"),
        Teilstand.Abgerechnet => Anzeigetext.Text("Abgerechnet"),
        _ => ""
    };

    /// <summary>Nur die Annehmer-Seite eines noch offenen Angebots darf annehmen.</summary>
    public bool KannAnnehmen => Eingehend && Stand == Teilstand.Angeboten;

    /// <summary>Nur die Anbieter-Seite darf solange zurückziehen, wie noch nichts läuft.</summary>
    public bool KannZurueckziehen => !Eingehend && Stand is Teilstand.Angeboten or Teilstand.Angenommen;
}

/// <summary>
/// Anfrage, eine Tour mit einer Partnerfirma zu teilen – der Aufteilungsvorschlag
/// (Partneranteil, Schadenzahler) steht schon beim Stellen mit in der Anfrage.
/// Je nach <c>Art</c> wird ein Fahrauftrag oder ein Angebot geteilt, mit den
/// erlaubten Fahrern und optional Anhänger und Lkw.
/// </summary>
public sealed record Teilanfrage(int PartnerschaftId, int? FahrauftragId, int? AngebotId,
    Teilart Art, int AnteilPartnerProzent, Schadenzahler SchadenZahlt,
    IReadOnlyList<int> FahrerIds, int? AnhaengerId, int? LkwId);
