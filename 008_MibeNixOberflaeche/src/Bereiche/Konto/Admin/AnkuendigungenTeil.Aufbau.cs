using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MibeNix.Contracts.Companies;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Hängt die Leisten und den Schritt aus AnkuendigungenTeil.Schrittleiste an Schritte, Arten und Vorlagen des Formulars und die
/// Karte aus AnkuendigungenTeil.Karte.cs an die Liste der Ankündigungen.
/// </summary>
public partial class AnkuendigungenTeil
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Schrittleiste.ItemsPanel = VierSpaltenLeiste;
        Schrittleiste.ItemTemplate = ErstelleSchrittVorlage();
        Artenleiste.ItemsPanel = FuenfSpaltenLeiste;
        Vorlagenleiste.ItemsPanel = VierSpaltenLeiste;
        Ankuendigungskarten.ItemTemplate = new FuncDataTemplate<Ankuendigung>((_, _) => BaueAnkuendigungsKarte());
    }
}
