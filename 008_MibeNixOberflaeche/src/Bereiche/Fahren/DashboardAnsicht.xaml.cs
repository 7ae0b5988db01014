/*
 * Avalonia user control whose constructor builds its layout from the paired XAML.
 */
using Avalonia.Controls;

using MibeNix.Gemeinsam;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class DashboardAnsicht : UserControl
{
	public DashboardAnsicht()
	{
		InitializeComponent();
	}
}
