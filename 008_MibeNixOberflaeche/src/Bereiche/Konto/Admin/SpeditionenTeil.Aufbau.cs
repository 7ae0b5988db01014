using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Hängt die Firmenkarte an die Liste, die Firmenseite an ihre Listen und legt die Ressourcen an, die sie lesen.</summary>
public partial class SpeditionenTeil
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Resources["Flottenbild"] = ErzeugeFlottenbalkenVorlage();
        Resources["Firmenband"] = ErzeugeAkzentVerlauf();
        Resources["Leise"] = ErzeugeKleinText();
        Resources["Kennzahl"] = ErzeugeTitelText();
        Resources["Zelle"] = ErzeugeZeilenText();
        Firmenliste.ItemTemplate = new FuncDataTemplate<Speditionskarte>((_, _) => BaueFirmenkarte());
        Hinweisliste.ItemTemplate = BaueHinweisVorlage();
        Firmenkennzahlen.Children.Add(BaueKennzahl("FirmaMitglieder", "Mitglieder", true));
        Firmenkennzahlen.Children.Add(BaueKennzahl("FirmaKasseEts2", "Kasse ETS2", true));
        Firmenkennzahlen.Children.Add(BaueKennzahl("FirmaKasseAts", "Kasse ATS", true));
        Firmenkennzahlen.Children.Add(BaueKennzahl("FirmaFahrten7", "Fahrten der Woche", true));
        Firmenkennzahlen.Children.Add(BaueKennzahl("FirmaErgebnis", "Ergebnis 30 Tage", false));
        Niederlassungsliste.ItemTemplate = new FuncDataTemplate<Firmenniederlassung>((_, _) => BaueDetailZeile("Stadt", "Firma", "Spiel"));
        Mitgliederliste.ItemTemplate = new FuncDataTemplate<Firmenmitglied>((_, _) => BaueSpeditionsZeile("Name", "Rolle", "Gehalt"));
    }
}
