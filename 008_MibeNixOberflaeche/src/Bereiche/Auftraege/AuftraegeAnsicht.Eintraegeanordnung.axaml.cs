/*
 * Gives the AuftraegeAnsicht control one static template, shared by all its instances, whose
 * function builds a new WrapPanel on every call.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege {
    public partial class AuftraegeAnsicht:UserControl {
        // Anordnung der Auftragseinträge: nebeneinander, mit Umbruch in neue Zeilen
        private static readonly FuncTemplate<Panel?> EintraegeAnordnung = new(() => {
            var anordnung = new WrapPanel();
            // The BeginInit and EndInit calls must stay balanced; together they mark the panel as
            // initialized before the template returns it.
            anordnung.BeginInit();
            anordnung.EndInit();
            return anordnung;
        });
    }
}
