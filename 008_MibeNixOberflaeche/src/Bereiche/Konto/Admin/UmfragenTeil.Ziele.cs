using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class UmfragenTeil
{
    private partial class XamlClosure_31
    {
        /// <summary>Die Leiste der Ziele einer Umfragekarte.</summary>
        public static object BaueZielleiste(IServiceProvider serviceProvider) => new WrapPanel();

        /// <summary>Ein Ziel als Knopf: legt die Antwort in diese Einordnung.</summary>
        public static object BaueZielknopf(IServiceProvider serviceProvider)
        {
            var knopf = new Button
            {
                Padding = new Thickness(9, 3, 9, 3),
                FontSize = 12,
                Margin = new Thickness(0, 0, 6, 6),
                [!ContentControl.ContentProperty] = new Binding("Name"),
                [!Button.CommandProperty] = new Binding("DataContext.SetzeUmfrageeinordnungCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
                },
                [!Button.CommandParameterProperty] = new Binding(),
            };
            Ressource(knopf, StyledElement.ThemeProperty, "Adminknopf");
            return knopf;
        }
    }
}
