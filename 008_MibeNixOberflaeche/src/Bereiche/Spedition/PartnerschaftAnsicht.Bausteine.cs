using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Companies;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PartnerschaftAnsicht
{
    /// <summary>Eine Partneranfrage ist ein Brief: die Karte, die BaueBrief baut.</summary>
    private Control ErzeugeAnfragekarte() => BaueBrief();

    /// <summary>Eine Nachricht im Austausch: wer und wann, darunter der Text.</summary>
    private Control NachrichtenEintragBauen(Partnernachricht nachricht)
    {
        var kopf = new TextBlock { Theme = Ressource<ControlTheme>("PsMessname"), Text = $"{nachricht.Name} · {nachricht.Zeit}" };
        var text = new TextBlock { Theme = Ressource<ControlTheme>("PsBody"), TextWrapping = TextWrapping.Wrap, Text = nachricht.Text };
        return new StackPanel
        {
            Margin = new Thickness(nachricht.VonUns ? 40 : 0, 0, nachricht.VonUns ? 0 : 40, 8),
            Children = { kopf, text },
        };
    }
}
