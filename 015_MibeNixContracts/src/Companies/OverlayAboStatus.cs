namespace MibeNix.Contracts.Companies;

/// <summary>Der Stand des Overlay-Abos: ohne, Probezeit, bezahlt und wartet auf den Schlüssel, aktiv, abgelaufen.</summary>
public enum OverlayAboStatus
{
    Ohne,
    Probezeit,
    WartetAufEinloesung,
    Aktiv,
    Abgelaufen,

    KeinAbo = Ohne,
    Probe = Probezeit,
    Wartet = WartetAufEinloesung,
}

/// <summary>Der Stand der Zahlung eines gekauften Overlay-Schlüssels.</summary>
public enum OverlayKaufstatus { Offen, Bezahlt, Fehlgeschlagen }
