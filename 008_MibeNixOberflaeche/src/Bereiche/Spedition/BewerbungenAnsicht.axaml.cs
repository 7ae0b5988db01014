/*
 * Loads the view's markup, gives its card list a template built in code for each
 * BewerbungkarteViewModel, and runs the view model's SchliesseCommand when AufSchleier gets a
 * pointer press.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class BewerbungenAnsicht : UserControl
{
    public BewerbungenAnsicht()
    {
        AvaloniaXamlLoader.Load(this);
        Resources["Kartenknopf"] = BaueKartenknopfThema();
        // Load must run first so the named "Kartenliste" control exists; each item then gets a
        // newly built card.
        this.Get<ItemsControl>("Kartenliste").ItemTemplate = new FuncDataTemplate<BewerbungkarteViewModel>((_, _) => BaueBewerbungskarte());
    }

    private void AufSchleier(object sender, PointerPressedEventArgs e)
    {
        if (DataContext is BewerbungenViewModel vm)
            vm.SchliesseCommand.Execute(null);
        // Marked handled even without a BewerbungenViewModel, so the press stops bubbling to
        // parent controls.
        e.Handled = true;
    }
}
