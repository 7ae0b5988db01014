/*
 * Avalonia user control whose pointer-press handler runs the view model's SchliesseCommand while
 * BlattOffen is true.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class UebertragungsblattAnsicht : UserControl
{
    public UebertragungsblattAnsicht() { InitializeComponent(); }

    private void AufSchleierGeklickt(object sender, PointerPressedEventArgs e)
    {
        // Does nothing when DataContext is null, another type, or the sheet is already closed.
        if (DataContext is MibeNix.Spedition.UebertragungViewModel model && model.BlattOffen)
            model.SchliesseCommand.Execute(null);
    }
}
