/*
 * Builds a themed checkbox whose label shows the data context's Bezeichnung and whose checked
 * state is bound two-way to Aktiv.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class FahrtAnsicht : UserControl
{
    private static CheckBox BaueAuswahlfeld()
    {
        var feld = new CheckBox { Margin = new Thickness(0, 4, 0, 4) };
        // The shared theme applies only when the running application resolves it as a
        // ControlTheme; otherwise the default checkbox look stays.
        if (Application.Current?.TryFindResource("PsCheckBox", out var thema) == true && thema is ControlTheme vorlage)
            feld.Theme = vorlage;
        feld.Bind(ContentControl.ContentProperty, new ReflectionBinding("Bezeichnung"));
        feld.Bind(ToggleButton.IsCheckedProperty, new ReflectionBinding("Aktiv") { Mode = BindingMode.TwoWay });
        return feld;
    }
}
