using Avalonia.Controls;
using Avalonia.Threading;

namespace MibeNix.Oberflaeche.Helfer;

/// <summary>
/// Die Bühne der Weihnachtsdeko: solange sie läuft, trägt das Raster die Klasse "laeuft",
/// an der die Flocken- und Figurenstile hängen.
/// </summary>
public sealed class Arena
{
    private readonly Grid _buehne;
    private readonly Canvas _geschenke;
    private Dispatcher? _faden;

    public Arena(Grid buehne, Canvas geschenke)
    {
        _buehne = buehne;
        _geschenke = geschenke;
    }

    /// <summary>Räumt die Geschenkfläche für einen frischen Start.</summary>
    public void GeschenkflaecheRaeumen() => _geschenke.Children.Clear();

    public void Starten(Dispatcher faden)
    {
        _faden = faden;
        faden.Post(() => _buehne.Classes.Set("laeuft", true));
    }

    public void Stoppen() => (_faden ?? Dispatcher.UIThread).Post(() => _buehne.Classes.Set("laeuft", false));
}
