using MibeNix.Services;

namespace MibeNix.Overlay;

/// <summary>Platz und Bildschirm der Einblendungen, wie in den Einstellungen gewählt.</summary>
public sealed class Overlayregeln : IOverlayregeln
{
    private readonly Einstellungen _einstellungen;

    public Overlayregeln(Einstellungen einstellungen) => _einstellungen = einstellungen;

    public Einblendplatz Platz => Einblendplaetze.AusNummer(_einstellungen.Einblendplatznummer);
    public int Bildschirm => _einstellungen.Bildschirmnummer;
}
