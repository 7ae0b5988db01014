/*
 * Builds the Avalonia data template that renders Kassenbalken items as rows.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class SpeditionenTeil : UserControl
{
    private IDataTemplate ErstelleKassenbalkenVorlage()
    {
        // The item is ignored here, so each call builds a fresh row.
        return new FuncDataTemplate<Kassenbalken>((_, _) => ErstelleKassenbalkenZeile());
    }
}
