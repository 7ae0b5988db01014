using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia;
using MibeNix.Oberflaeche.Bereiche.Fahren;
using MibeNix.Oberflaeche.ViewModels;

namespace MibeNix.Oberflaeche.Views
{
	public partial class ShellAnsicht : UserControl
	{
  static readonly TimeSpan Klicksperre = TimeSpan.FromMilliseconds(250);
		DateTime _postfachZu = DateTime.MinValue;
		/// <summary>
		/// Um diesen Abzug bleibt die Rolle des Zielfensters niedriger als die Ansicht.
		/// </summary>
		const double Zielabzug = 110;
		const double Titelabstand = 12;

		/// <summary>
		/// Der Titel sitzt in der Mitte des Kopfes und rückt aus, wenn die Ränder es
		/// verlangen. Fehlt sein Platz ganz, blendet er sich aus.
		/// </summary>
		bool _titelGeplant;

  public static FuncValueConverter<double, ITransform> Anteilsbalken { get; } = new(anteil =>
   new ScaleTransform(Math.Clamp(anteil, 0, 1), 1));

  /// <summary>
  /// Only a non-zero int counts as present. Null and other types give false.
  /// </summary>
  public static FuncValueConverter<object, bool> Zahlda { get; } = new(wert => wert is int n && n != 0);

		public ShellAnsicht()
		{
			InitializeComponent();

			Menueliste.AddHandler(Button.ClickEvent, AufMenuezeile);
			Schneeruhe.Haenge(Kopfschnee, Kopfschnee);
			Reiter.SizeChanged += (_, _) => PlaneTitel();
			Firmenleiste.SizeChanged += (_, _) => PlaneTitel();
			Titelgruppe.SizeChanged += (_, _) => PlaneTitel();
			Firmenleiste.PropertyChanged += (_, e) =>
			{
				if (e.Property == IsVisibleProperty) PlaneTitel();
			};
			if (Titelgruppe.Parent is Control leiste) leiste.SizeChanged += (_, _) => PlaneTitel();

			// The target pop-up keeps at least 200 in height, however small the view is.
			SizeChanged += (_, _) => Zielrolle.MaxHeight = Math.Max(200, Bounds.Height - Zielabzug);

			// Die Bonusarten des Zielassistenten stehen mit ihrem Namen in der Auswahl.
			Bonuswahl.ItemTemplate = new FuncDataTemplate<string>((_, _) => (Control)Vorlagen.BaueBonusartText(new Bauort(this)));
		}

		/// <summary>
		/// Legt den Titel nach der Zeilenbreite neu - einmal nach Abschluss des Aufbaus.
		/// </summary>
		void PlaneTitel()
		{
			// Several size changes can arrive in one layout pass. This flag merges them into one
			// arrangement, posted at Loaded priority so the bounds it reads are already final.
			if (_titelGeplant) return;
			_titelGeplant = true;
			Dispatcher.UIThread.Post(() =>
			{
				_titelGeplant = false;
				OrdneTitel();
			}, DispatcherPriority.Loaded);
		}

		void OrdneTitel()
		{
			// Before the first layout the bar has no width. Measuring then would hide the title
			// for no reason.
			if (Titelgruppe.Parent is not Control leiste || leiste.Bounds.Width <= 0) return;

			// Both parts are made visible again before measuring, so the measured size always
			// includes the text, even if an earlier pass hid it.
			Titeltext.IsVisible = true;
			Titelgruppe.IsVisible = true;
			Titelgruppe.Measure(Avalonia.Size.Infinity);
			// The desired size holds the indent an earlier pass gave the group; only the group counts.
			var gruppenbreite = Titelgruppe.DesiredSize.Width - Titelgruppe.Margin.Left;
			// This is the group width without the text, used when only the remaining part fits.
			var textbreite = gruppenbreite - Titeltext.DesiredSize.Width;

			var reiterRechts = Reiter.IsVisible
				? Reiter.TranslatePoint(new Avalonia.Point(Reiter.Bounds.Width, 0), leiste)?.X ?? 0
				: 0;
			var firmenLinks = Firmenleiste.IsVisible && Firmenleiste.Bounds.Width > 0
				? Firmenleiste.TranslatePoint(new Avalonia.Point(0, 0), leiste)?.X
				: null;
			// The left edge of the free space comes from the company bar if it is shown. Otherwise
			// it is the end of the first two grid columns, and failing both, the full bar width.
			var zielLinks = firmenLinks
				?? (Reiter.Parent is Grid rand && rand.ColumnDefinitions.Count > 1
					? rand.TranslatePoint(new Avalonia.Point(rand.ColumnDefinitions[0].ActualWidth + rand.ColumnDefinitions[1].ActualWidth, 0), leiste)?.X
					: null)
				?? leiste.Bounds.Width;

			var mitte = leiste.Bounds.Width / 2;
			// This is the free half-width around the centre. For example, with a width of 1000,
			// tabs ending at 300 and the target at 800, it is min(200, 300) - 12 = 188.
			var bisZiel = Math.Min(mitte - reiterRechts, zielLinks - mitte) - Titelabstand;
			// Using the same numbers, the gap beside the tabs is 800 - 300 - 24 = 476.
			var zwischen = zielLinks - reiterRechts - (2 * 12);

			if (gruppenbreite / 2 <= bisZiel)
				StelleTitel(null);
			else if (textbreite / 2 <= bisZiel)
			{
				Titeltext.IsVisible = false;
				StelleTitel(null);
			}
			else if (gruppenbreite <= zwischen)
				StelleTitel(reiterRechts + 12);
			else if (textbreite <= zwischen)
			{
				Titeltext.IsVisible = false;
				StelleTitel(reiterRechts + 12);
			}
			else
				Titelgruppe.IsVisible = false;
		}

		/// <summary>
		/// Ohne «links» sitzt der Titel in der Zeilenmitte, sonst linksbündig um
		/// «links» eingerückt neben dem Reiter.
		/// </summary>
		void StelleTitel(double? links)
		{
			Titelgruppe.HorizontalAlignment = links is null
				? Avalonia.Layout.HorizontalAlignment.Center
				: Avalonia.Layout.HorizontalAlignment.Left;
			Titelgruppe.Margin = new Avalonia.Thickness(links ?? 0, 0, 0, 0);
		}

		Window? Fenster => TopLevel.GetTopLevel(this) as Window;

		void AufMenuezeile(object? sender, RoutedEventArgs e)
   {
		  if (DataContext is ShellViewModel vm)
   vm.MenueOffen = false;
		}

  void AufPostfachZu(object? sender, EventArgs e) => _postfachZu = DateTime.UtcNow;

  void AufPostfach(object? sender, RoutedEventArgs e)
  {
   if (DataContext is not ShellViewModel vm)
    return;
   // A click that arrives within 250 ms of the inbox closing keeps it closed instead of reopening
   // it at once.
   if (DateTime.UtcNow - _postfachZu < Klicksperre)
    vm.Postfach.Offen = false;
   else
    vm.Postfach.Offen = !vm.Postfach.Offen;
  }

		private void OnMinimise(object? sender, RoutedEventArgs e)
		{
			var window = Fenster;

			if (window != null)
				window.WindowState = WindowState.Minimized;
		}

		private void OnToggleMaximise(object? sender, RoutedEventArgs e)
		{
			var window = Fenster;

			if (window == null)
				return;

			window.WindowState = window.WindowState == WindowState.Maximized
				? WindowState.Normal
				: WindowState.Maximized;
		}

		private void OnClose(object? sender, RoutedEventArgs e)
		{
			Fenster?.Close();
		}
	}
}
