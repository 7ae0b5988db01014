using MibeNix.Services;

namespace MibeNix.Overlay;

/// <summary>Die Fahrzeugeinblendung über dem Spiel: Hinweise und Fahrzeugmeldungen gehen an das Overlay.</summary>
public sealed class OverlayFahrzeugeinblendung : IFahrzeugeinblendung
{
    private readonly Overlaydienst _overlay;

    public OverlayFahrzeugeinblendung(Overlaydienst overlay) => _overlay = overlay;

    public void Hinweis(string titel, string text) => _overlay.Hinweis(titel, text);
    public void Fahrzeugmeldung(string titel, string text) => _overlay.Fahrzeugmeldung(titel, text);
    public void FahrzeugmeldungWeg() => _overlay.FahrzeugmeldungWeg();
}
