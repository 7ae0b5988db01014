using Avalonia.Controls;
using Avalonia.Data;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

/// <summary>Die Bindungen der Werbekarte (Build_15): Preis, Name, Beschreibung, Stand, Knopftext und Buchen eines Werbeangebots.</summary>
public partial class FinanzenAnsicht
{
    private static Bauzusammenhang CreateContext(IServiceProvider dienste) => new(dienste);

    private partial class XamlClosure_62
    {
        private static BindingBase Build_18(IServiceProvider dienste) => new Binding("Preistext");

        private static BindingBase Build_20(IServiceProvider dienste) => new Binding("Name");

        private static BindingBase Build_21(IServiceProvider dienste) => new Binding("Beschreibung");

        private static BindingBase Build_23(IServiceProvider dienste) => new Binding("Statustext");

        private static BindingBase Build_29(IServiceProvider dienste) => new Binding("Knopftext");

        private static BindingBase Build_31(IServiceProvider dienste) => new Binding("DataContext.BuchenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
        };
    }
}
