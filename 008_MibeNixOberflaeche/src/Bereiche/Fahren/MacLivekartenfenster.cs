using Avalonia.Controls;
using MibeNix.Services;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Das Livekartenfenster als eigenes Fenster auf dem Mac. Es merkt sich, ob es
/// offen ist, und lässt sich nach vorn holen.
/// </summary>
public sealed class MacLivekartenfenster : ILivekartenfenster
{
    private Livekartenfenster? _fenster;

    public bool Offen => _fenster is not null;

    public void Zeige(LivekartenfensterViewModel modell, Action geschlossen)
    {
        var fenster = new Livekartenfenster { DataContext = modell };
        // The callback runs before the field is cleared, so Offen is still true while it runs.
        fenster.Closed += (_, _) =>
        {
            geschlossen();
            _fenster = null;
        };
        // Calling Zeige again replaces the reference without closing the earlier window.
        _fenster = fenster;
        fenster.Show();
    }

    public void NachVorn()
    {
        var fenster = _fenster;
        if (fenster is null) return;
        // Activate alone does not restore a minimized window, so it is set back to normal first.
        if (fenster.WindowState == WindowState.Minimized) fenster.WindowState = WindowState.Normal;
        fenster.Activate();
    }

    public void Schliesse() => _fenster?.Close();
}
