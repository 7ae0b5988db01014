using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MibeNix.Auftraege;
using MibeNix.Oberflaeche.Bereiche.Fahren;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public partial class AuftraegeAnsicht : UserControl
{
    /// <summary>Die gebauten Kacheln und Hinweise als Vorlagen für die Markup-Datei.</summary>
    public IDataTemplate Ticketvorlage => new FuncDataTemplate<Auftragskarte>((_, _) => (Control)Ticketkachel.Baue(new Bauort(this)));

    public IDataTemplate Unterwegsvorlage => new FuncDataTemplate<Auftragskarte>((_, _) => (Control)BaueAuftragskachel(new Bauort(this)));

    public IDataTemplate Hinweisvorlage => HinweisVorlage();
}
