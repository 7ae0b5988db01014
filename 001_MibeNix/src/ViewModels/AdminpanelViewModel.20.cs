using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    #region Adminpanel

    [ObservableProperty] private  int regelKmZeitraum;
    [ObservableProperty] private  int regelBussgeld;
    [ObservableProperty] private  int regelAustritt;
    [ObservableProperty] private  bool regelMaut;
    [ObservableProperty] private  bool regelDarlehen;
    [ObservableProperty] private  bool regelWebhook;
    [ObservableProperty] private  bool verlaufLeer;

    #endregion

    #region Firmendialog

    /// <summary>
    /// Every dependent property below is derived from this value, so a single assignment refreshes
    /// the whole dialog's visibility, texts and input fields.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeFirmendialog), nameof(DialogTitel), nameof(DialogSatz), nameof(DialogKnopf),
        nameof(DialogGefaehrlich), nameof(DialogNormal), nameof(ZeigeDialogBetrag), nameof(DialogBetragname),
        nameof(ZeigeDialogKennzeichen), nameof(ZeigeDialogAuswahl), nameof(DialogAuswahlname),
        nameof(ZeigeDialogAusbau), nameof(ZeigeDialogName), nameof(ZeigeDialogGrund))]
    private  Firmendialog firmendialog = Firmendialog.Unsichtbar;
    [ObservableProperty] private  string dialogBetrag = "0,00€";
    [ObservableProperty] private  string dialogKennzeichen = "MS-AA-XYZ123";
    [ObservableProperty] private  string dialogName = "BravanorPower2026";
    [ObservableProperty] private  string dialogGrund = "";

    #endregion

    #region Firmendialog (Auswahl und Ausbau)

    [ObservableProperty] private  IReadOnlyList<Dialogwahl> dialogAuswahl = [];
    [ObservableProperty] private Dialogwahl dialogGewaehlt;

    [ObservableProperty] private  string ausbauLkw = "";
    [ObservableProperty] private  string ausbauAnhaenger = "";
    [ObservableProperty] private  string ausbauWerkstatt = "";
    [ObservableProperty] private  string ausbauLager = "";
    [ObservableProperty] private  bool ausbauTank;
    [ObservableProperty] private  string dialogFehler = "";

    #endregion

    #region XP-Tabelle

    [ObservableProperty] private  bool xpGeladen;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(XpZuRaus))]
    private  bool xpVerfuegbar;
    [ObservableProperty] private  string xpLevelText = "—";
    [ObservableProperty] private  string xpGesamtText = "";
    [ObservableProperty] private  string xpHoechstesText = "";
    [ObservableProperty] private  string xpNaechsteText = "";
    [ObservableProperty] private  double xpFortschritt;
    [ObservableProperty] private  bool xpEintraegeLeer;
    [ObservableProperty] private  bool xpFreischaltungenLeer;

    #endregion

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
