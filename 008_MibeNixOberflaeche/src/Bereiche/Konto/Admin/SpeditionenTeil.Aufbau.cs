using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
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
        // Die Segmente des Anteilsbalkens für Miete und ohne Fahrer (SpeditionenTeil.Anteilsbalken).
        Resources["Amber"] = ErzeugeGoldPinsel();
        Resources["Silberbalken"] = ErzeugeSilberPinselGedaempft();
        Firmenliste.ItemTemplate = new FuncDataTemplate<Speditionskarte>((_, _) => BaueFirmenkarte());
        Hinweisliste.ItemTemplate = BaueHinweisVorlage();
        Firmenkennzahlen.Children.Add(BaueKennzahl("FirmaMitglieder", "Mitglieder", true));
        Firmenkennzahlen.Children.Add(BaueKennzahl("FirmaKasseEts2", "Kasse ETS2", true));
        Firmenkennzahlen.Children.Add(BaueKennzahl("FirmaKasseAts", "Kasse ATS", true));
        Firmenkennzahlen.Children.Add(BaueKennzahl("FirmaFahrten7", "Fahrten der Woche", true));
        Firmenkennzahlen.Children.Add(BaueKennzahl("FirmaErgebnis", "Ergebnis 30 Tage", false));
        Niederlassungsliste.ItemTemplate = new FuncDataTemplate<Firmenniederlassung>((_, _) => BaueDetailZeile("Stadt", "Firma", "Spiel"));
        Mitgliederliste.ItemTemplate = new FuncDataTemplate<Firmenmitglied>((_, _) => BaueSpeditionsZeile("Name", "Rolle", "Gehalt"));
        Einnahmenliste.ItemTemplate = ErstelleKassenbalkenVorlage();
        Ausgabenliste.ItemTemplate = ErstelleKassenbalkenVorlage();
        Niederlassungskarten.ItemTemplate = new FuncDataTemplate<Firmenniederlassung>((_, _) => BaueNiederlassungskarte());
        Fahrzeugliste.ItemTemplate = new FuncDataTemplate<Firmenfahrzeug>((_, _) => BaueFahrzeugzeile());
        Mitgliederzeilen.ItemTemplate = new FuncDataTemplate<Firmenmitglied>((_, _) => (Control)XamlClosure_28.BaueMitgliederzeile(null!));
        Rollenliste.ItemTemplate = new FuncDataTemplate<Firmenrolle>((_, _) => BaueSpeditionsZeile("Name", "Gehalt", "Mitglieder"));
        Verlaufliste.ItemTemplate = new FuncDataTemplate<Firmenverlauf>((_, _) => BaueDetailZeile("Wann", "Text", "Von"));
    }

    /// <summary>Ein Fahrzeug des Fuhrparks: die Zeile aus SpeditionenTeil.Fahrzeugzeile, rechts die Eingriffe, die sein Stand erlaubt.</summary>
    private static Control BaueFahrzeugzeile()
    {
        var knoepfe = new WrapPanel { Width = 220, VerticalAlignment = VerticalAlignment.Center };
        foreach (var (text, befehl, sichtbar) in new[]
        {
            ("Kennzeichen", "FrageKennzeichenCommand", "Darf"), ("Aus der Werkstatt", "FrageWerkstattRausCommand", "ZeigeWerkstatt"),
            ("Panne beheben", "FragePanneCommand", "ZeigePanne"), ("Lösen", "FrageZuweisungLoesenCommand", "ZeigeLoesen"),
            ("Zuweisen", "FrageFahrerZuweisenCommand", "ZeigeZuweisen"),
        })
        {
            var knopf = new Button { Content = text, Margin = new Avalonia.Thickness(6, 0, 0, 0), [!Button.CommandParameterProperty] = new Binding(), [!IsVisibleProperty] = new Binding(sichtbar) };
            SetzeRessource(knopf, ThemeProperty, "Kleinknopf");
            knopf.Bind(Button.CommandProperty, PanelBindung(befehl));
            knoepfe.Children.Add(knopf);
        }
        DockPanel.SetDock(knoepfe, Dock.Right);
        return new DockPanel { Children = { knoepfe, BaueFahrzeugangaben() } };
    }
}
