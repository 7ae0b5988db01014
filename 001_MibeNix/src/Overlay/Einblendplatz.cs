/*
 * Overlay positions, including Aus, and a source for position and screen.
 */
namespace MibeNix.Overlay;

public enum Einblendplatz { Aus, ObenLinks, ObenMitte, ObenRechts, UntenLinks, UntenMitte, UntenRechts }

public interface IOverlayregeln
{
    Einblendplatz Platz { get; }
    int Bildschirm { get; }
}
