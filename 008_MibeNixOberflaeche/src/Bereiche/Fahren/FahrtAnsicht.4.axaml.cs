/*
 * Partial view control that loads its markup when constructed and can supply a data template for
 * FahrtViewModel items.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MibeNix.Fahrt;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class FahrtAnsicht : UserControl
{
    public FahrtAnsicht()
    {
        InitializeComponent();
    }

    private static IDataTemplate ErstelleFahrtVorlage()
    {
        // Both lambda arguments, the item and the name scope, are ignored; the item is not passed
        // on.
        return new FuncDataTemplate<FahrtViewModel>((_, _) => ErstelleFahrtInhalt());
    }
}
