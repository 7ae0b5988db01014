/*
 * Builds a data template that renders FahrtViewModel items with content from ErstelleFahrtInhalt.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MibeNix.Fahrt;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class FahrtAnsicht : UserControl
{
    private static IDataTemplate ErstelleFahrtVorlage()
    {
        // Both arguments are discarded, so the content never depends on the item.
        return new FuncDataTemplate<FahrtViewModel>((_, _) => ErstelleFahrtInhalt());
    }
}
