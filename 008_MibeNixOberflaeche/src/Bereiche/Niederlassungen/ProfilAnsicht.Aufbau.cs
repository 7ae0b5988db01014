using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Fahrt;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>Hängt die Bausteine der Profilteile an die Listen der Seite.</summary>
public partial class ProfilAnsicht
{
    private void BaueListen()
    {
        Postfachliste.ItemTemplate = new FuncDataTemplate<Postfachzeile>((_, _) => BauePostfachEintrag());
        Ticketliste.ItemTemplate = TicketzeilenVorlage;
        Bewertungsliste.ItemTemplate = new FuncDataTemplate<Bewertungszeile>((_, _) => BaueBewertungszeile());
        Academyhinweis.ContentTemplate = new FuncDataTemplate<Academybereich>((_, _) => BaueHinweisText());
    }

    /// <summary>Name links, Wert rechts.</summary>
    private static Control BaueBewertungszeile()
    {
        var name = MessText();
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        var wert = BaueWertText();
        Grid.SetColumn(wert, 1);
        return new Grid { ColumnDefinitions = new ColumnDefinitions("200,*"), Children = { name, wert } };
    }
}
