/*
 * Holds data templates declared in the paired XAML markup, loaded once at construction.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public class Vorlagen : DataTemplates
{
    public Vorlagen()
    {
        InitializeComponent();
    }

	/// <summary>
	/// Populates this template collection from its associated XAML.
	/// </summary>
	private void InitializeComponent()
	{
		global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
	}
}
