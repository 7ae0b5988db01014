using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bereiche.Spedition;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Die Bausteine, die InitializeComponent der Werkstatt ruft: die Themen, Vorlagen und Karten der anderen Teile.</summary>
public partial class HandyWerkstattAnsicht
{
    private Teilebild ErstelleTeilebild() => TeilebildErzeugen();

    private ControlTheme ErstelleHandykarte() => KartenThema();

    private ControlTheme ErstelleKlein() => HinweisTextThema();

    private ControlTheme ErstelleFeldname() => AbschnittTitelThema();

    private ControlTheme ErstelleKartenzeile() => ListenZeilenThema();

    private ITemplate<Panel> ErstelleUntereinander() => ListenPanelVorlage();

    private Control ErstelleAuftragsvorlage() => BaueAuftragskarte();

    private Control ErstelleBestellvorlage() => BaueKarte();

    private Control ErstelleTeilevorlage() => BaueTeilEintrag();

    /// <summary>Eine Niederlassung in der Auswahl: Ort und Firma, im gemischten Verbund mit dem Schild der Herkunft.</summary>
    private Control ErstelleNiederlassungsvorlage()
    {
        var schildText = MitKlasse(new TextBlock { Theme = Thema("PsFirmenschildText") }, "bus", new Binding("IstBusherkunft"));
        schildText.Bind(TextBlock.TextProperty, new Binding("Herkunftsschild"));
        var schild = MitKlasse(new Border { Margin = new Avalonia.Thickness(8, 0, 0, 0), Theme = Thema("PsFirmenschild"), Child = schildText }, "bus", new Binding("IstBusherkunft"));
        schild.Bind(IsVisibleProperty, AnsichtBindung("ZeigeFirmenschild"));
        var ort = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        ort.Bind(TextBlock.TextProperty, new Binding("Anzeige"));
        return new StackPanel { Orientation = Orientation.Horizontal, Children = { ort, schild } };
    }

    /// <summary>Eine Niederlassung in der Lagerauswahl: wie in der Werkstatt, darunter die Regale.</summary>
    private Control ErstelleLagerNiederlassungsvorlage()
    {
        var regale = Textzeile("Klein", null);
        regale.Bind(TextBlock.TextProperty, new Binding("Lagertext"));
        return new StackPanel { Children = { ErstelleNiederlassungsvorlage(), regale } };
    }
}
