using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class UebertragungsblattAnsicht : UserControl
{
    public UebertragungsblattAnsicht()
    {
        // Must run before any control from the markup is accessed.
        AvaloniaXamlLoader.Load(this);
    }

    private static IDataTemplate ErstelleUebertragungsbereichVorlage()
    {
        // Matches only Uebertragungsbereich items and ignores the entry itself, so each area gets
        // freshly built, identical content.
        return new FuncDataTemplate<Uebertragungsbereich>(
            (bereich, _) => ErstelleUebertragungsbereichInhalt());
    }
}
