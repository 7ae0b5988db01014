using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using MibeNix.Dispo;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class DispoAnsicht : UserControl
{
    /// <summary>Waagerechtes Zeilen-Panel für die Listen der Ansicht.</summary>
    private static ITemplate<Panel?> ErzeugeWaagerechtesZeilenPanel() =>
        new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal });

    /// <summary>Darstellungsvorlage für eine <see cref="Planungszeile"/>.</summary>
    private IDataTemplate ErzeugePlanungszeilenVorlage() =>
        new FuncDataTemplate<Planungszeile>((zeile, _) => ErzeugePlanungszeilenInhalt(zeile));
}
