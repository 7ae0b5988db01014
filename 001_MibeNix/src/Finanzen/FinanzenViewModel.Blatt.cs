/*
 * Tracks which side sheet of the finance view is open by a string key. It derives one flag per
 * sheet and a translated title from that key, and two commands open or close a sheet. Opening
 * first clears the previous messages, the error and the receipt, then sets the key. For the
 * payday, insurance and advertising sheets it then starts their loading for the selected account.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Services;

namespace MibeNix.Finanzen;

public sealed partial class FinanzenViewModel
{
    /// <summary>Das offene Blatt; leer, wenn keines offen ist.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(BlattOffen), nameof(Blatttitel),
        nameof(IstBlattUeberweisen), nameof(IstBlattLebenskosten), nameof(IstBlattAbzug),
        nameof(IstBlattSteuer), nameof(IstBlattKredit),
        nameof(IstBlattLohntag), nameof(IstBlattVersicherung), nameof(IstBlattWerbung),
        nameof(IstBlattVerlauf))]
    private string _blatt = "";

    /// <summary>
    /// An empty key means no sheet is open. Any non-empty key counts as open, even one that none of
    /// the flags below matches.
    /// </summary>
    public bool BlattOffen => Blatt.Length > 0;
    public bool IstBlattUeberweisen => Blatt == "ueberweisen";
    public bool IstBlattLebenskosten => Blatt == "lebenskosten";
    public bool IstBlattAbzug => Blatt == "abzug";
    public bool IstBlattSteuer => Blatt == "steuer";
    public bool IstBlattKredit => Blatt == "kredit";
    public bool IstBlattLohntag => Blatt == "lohntag";
    public bool IstBlattVersicherung => Blatt == "versicherung";
    public bool IstBlattWerbung => Blatt == "werbung";
    public bool IstBlattVerlauf => Blatt == "verlauf";

    /// <summary>
    /// Any key not listed, including the empty one, gives an empty title.
    /// </summary>
    public string Blatttitel => Blatt switch
    {
        "ueberweisen" => Uebersetzung.Text("Überweisen"),
        "lebenskosten" => Uebersetzung.Text("Lebenskosten"),
        "abzug" => Uebersetzung.Text("Abzug vom nächsten Lohn"),
        "steuer" => Uebersetzung.Text("Steuer"),
        "kredit" => Uebersetzung.Text("Kredit"),
        "lohntag" => Uebersetzung.Text("Lohntag"),
        "versicherung" => Uebersetzung.Text("Versicherungen"),
        "werbung" => Uebersetzung.Text("Werbung"),
        "verlauf" => Uebersetzung.Text("Übertragener Verlauf"),
        _ => "",
    };

    [RelayCommand]
    private void OeffneBlatt(string name)
    {
        // The old messages are cleared before the key changes, so a result from the previous sheet
        // does not show on the new one.
        Ueberweisungsmeldung = "";
        Fehler = "";
        Lohntagmeldung = "";
        Beleg = null;
        // A null name is stored as empty, which closes the sheet.
        Blatt = name ?? "";
        // The payday load is not awaited; its errors land in Fehler, which was just cleared.
        if (IstBlattLohntag)
            _ = HoleLohntagAsync();
        // These sheets load only when an account is selected; the flag passed says whether that
        // account's game is ATS.
        if (IstBlattVersicherung && GewaehltesKonto is { } versicherungkonto)
            Versicherung.ZeigeAsync(versicherungkonto.Spiel == "ATS", versicherungkonto.Firma);
        if (IstBlattWerbung && GewaehltesKonto is { } werbekonto)
            Werbung.ZeigeAsync(werbekonto.Spiel == "ATS", werbekonto.Firma);
    }

    [RelayCommand]
    private void SchliesseBlatt() => Blatt = "";
}
