namespace MibeNix.Contracts.Companies;

/// <summary>Die Laufzeit eines Overlay-Abos.</summary>
public enum OverlayPaket
{
    EinMonat,
    SechsMonate,
    ZwoelfMonate,
}

/// <summary>Der ältere Name des Jahresabos, ohne eigenen Wert, damit die Paketliste nichts doppelt zeigt.</summary>
public static class Overlaypaketnamen
{
    extension(OverlayPaket)
    {
        public static OverlayPaket Jahresabo => OverlayPaket.ZwoelfMonate;
    }
}

/// <summary>Wozu der Nutzer beim Overlay zustimmt.</summary>
public enum OverlayZustimmungsart
{
    Probezeit,
    Kauf,
}
