using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MibeNix.Dispo;

public partial class DispoView : UserControl
{
	public DispoView()
	{
		InitializeComponent();
	}

	private void KetteRollen(object sender, MouseWheelEventArgs e)
	{
		if (sender is not ScrollViewer viewer) return;

		// The wheel event is always consumed here, so the inner viewer never scrolls vertically on
		// its own.
		e.Handled = true;
		if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
		{
			viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset - e.Delta);
			return;
		}

		// Without Shift, a new wheel event is raised on the parent so the page scrolls instead of
		// the chain.
		if (VisualTreeHelper.GetParent(viewer) is UIElement aeussererRahmen)
			aeussererRahmen.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
			{
				RoutedEvent = UIElement.MouseWheelEvent,
				Source = viewer,
			});
	}

	// Die Wahlen der Seitenleiste hängen aneinander: die Zeile stellt die nächste auf den ersten Eintrag, ehe deren Liste
	// wechselt, und die Wahl verliert ihn dabei; steht sie danach leer, nimmt sie wie die Zeile den ersten ihrer neuen Liste.
	private void WahlGewechselt(object? sender, System.Windows.Data.DataTransferEventArgs e)
	{
		if (sender is ComboBox wahl && e.Property == ItemsControl.ItemsSourceProperty && wahl.SelectedIndex < 0 && wahl.Items.Count > 0)
			wahl.SelectedIndex = 0;
	}

	private void KetteGewachsen(object sender, ScrollChangedEventArgs e)
	{
		// Only growth in width jumps to the end, so manual scrolling stays put.
		if (sender is ScrollViewer viewer && e.ExtentWidthChange != 0)
			viewer.ScrollToRightEnd();
	}
}
