using Avalonia.Controls;
using Avalonia.Data;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

/// <summary>Die Bindungen der Werbekarte (BaueWerbekarte): Preis, Name, Beschreibung, Stand, Knopftext und Buchen eines Werbeangebots.</summary>
public partial class FinanzenAnsicht
{
    private static Bauzusammenhang CreateContext(IServiceProvider dienste) => new(dienste);

    private partial class XamlClosure_62
    {
        private static BindingBase Preisbindung(IServiceProvider dienste) => new Binding("Preistext");

        private static BindingBase Namensbindung(IServiceProvider dienste) => new Binding("Name");

        private static BindingBase Beschreibungsbindung(IServiceProvider dienste) => new Binding("Beschreibung");

        private static BindingBase Statusbindung(IServiceProvider dienste) => new Binding("Statustext");

        private static BindingBase Knopftextbindung(IServiceProvider dienste) => new Binding("Knopftext");

        private static BindingBase Buchenbindung(IServiceProvider dienste) => new Binding("DataContext.BuchenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
        };
    }
}
