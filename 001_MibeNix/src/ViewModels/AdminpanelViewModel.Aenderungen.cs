using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    // Der Volltext-Filter zieht live mit.
    partial void OnAbofilterChanged(string value) => FiltereAbos();

    partial void OnAbosucheChanged(string value) => FiltereAbos();

    // Ein Fehler mit Dauer räumt sich selbst (Abbruch per CancellationTokenSource).
    partial void OnFehlerChanged(string value)
    {
        // Cancel the previous timer first, so an older countdown cannot blank out a message that
        // was set after it.
        _fehleruhr?.Cancel();
        // An empty message only stops the pending timer; clearing Fehler from the timer lands here
        // too and starts nothing new.
        if (value.Length == 0) return;
        // The field and the local point to the same source; the closure keeps its own token, so a
        // later replacement of the field does not affect it.
        var uhr = _fehleruhr = new CancellationTokenSource();
        // Fire and forget: the setter returns at once, and the message clears itself after
        // Fehlerdauer unless cancelled.
        _ = BlendeAusAsync(Fehlerdauer, uhr.Token, () => Fehler = "");
    }
}
