/*
 * Supplies a data template that matches Uebertragungsbereich items and builds their controls
 * through a shared content factory.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class UebertragungsblattAnsicht : UserControl
{
    private static IDataTemplate ErstelleUebertragungsbereichVorlage()
    {
        // The item itself is ignored; each match gets fresh content from
        // ErstelleUebertragungsbereichInhalt.
        return new FuncDataTemplate<Uebertragungsbereich>(
            (bereich, _) => ErstelleUebertragungsbereichInhalt());
    }
}
