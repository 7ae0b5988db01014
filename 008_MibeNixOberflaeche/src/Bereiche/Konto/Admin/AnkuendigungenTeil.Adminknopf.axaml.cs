/*
 * Builds a small button themed by the "Adminknopf" resource that shows the current item's
 * Beschriftung and runs the enclosing UserControl's AusfuehrenCommand on that item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AnkuendigungenTeil : UserControl
{
	private static Button ErstelleAdminknopf()
	{
		var knopf = new Button
		{
			Padding = new Thickness(9, 3, 9, 3),
			FontSize = 12,
			Margin = new Thickness(0, 0, 6, 0),
		};

		// The resource observable lets the theme resolve once the button joins the tree.
		knopf.Bind(StyledElement.ThemeProperty, knopf.GetResourceObservable("Adminknopf"));
		knopf.Bind(ContentControl.ContentProperty, new Binding("Beschriftung"));

		// Der Befehl liegt im AdminpanelViewModel der umgebenden Ansicht.
		knopf.Bind(Button.CommandProperty, new Binding("DataContext.AusfuehrenCommand")
		{
			RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
			{
				AncestorType = typeof(UserControl)
			}
		});
		// A path-less binding passes the whole DataContext item as the parameter.
		knopf.Bind(Button.CommandParameterProperty, new Binding());

		return knopf;
	}
}
