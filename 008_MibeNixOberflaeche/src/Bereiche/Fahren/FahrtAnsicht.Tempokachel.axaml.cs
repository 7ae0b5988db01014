/*
 * Builds the speed tile of the driving view in code rather than markup: a header with a title and
 * a warning pill, a square gauge of three stacked Ringbogen arcs with the speed in its centre, and
 * a column of label/value rows. Live values come only from bindings against the control's
 * DataContext, so the tile shows data only once paths such as Stand.Tempo, ZeigeSpiel and
 * ZeigeTempowarnung resolve there. Themes, brushes and the converter are found by key with
 * FindResource from this control, so they must be reachable from it when the tile is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;
using System;

namespace MibeNix.Oberflaeche.Bereiche.Fahren
{
	public partial class FahrtAnsicht : UserControl
	{
		private Control BaueTempoKachel()
		{
			// The tile is a vertical stack of a fixed-height header grid and a two-column body
			// grid.
			var kachel = new Border { Theme = Thema("RuhigKachel") };
			var inhalt = new StackPanel();
			kachel.Child = inhalt;

			var kopf = new Grid { Height = 32d };
			inhalt.Children.Add(kopf);

			var titel = new TextBlock
			{
				Theme = Thema("PsLabel"),
				Margin = new Thickness(0d, 0d, 0d, 0d),
				VerticalAlignment = VerticalAlignment.Center,
				Foreground = (IBrush?)Ressource("PsBrushAccentBright")
			};
			SetzeText(titel, "Tempo");
			kopf.Children.Add(titel);

			// The pill shares the header's single cell with the title and sits at its right edge;
			// it is shown only while ZeigeTempowarnung is true.
			var pille = new Border
			{
				Theme = Thema("Cockpitpille"),
				Height = 32d,
				HorizontalAlignment = HorizontalAlignment.Right
			};
			// The pattern match keeps the theme's own corner radius when the key is absent or
			// holds something other than a CornerRadius.
			if (Ressource("PsKnopfRadius") is CornerRadius radius)
			{
				pille.CornerRadius = radius;
			}
			pille.Bind(Visual.IsVisibleProperty, new Binding("ZeigeTempowarnung"));
			kopf.Children.Add(pille);

			var pillenInhalt = new StackPanel
			{
				Orientation = Orientation.Horizontal,
				VerticalAlignment = VerticalAlignment.Center
			};
			pille.Child = pillenInhalt;

			pillenInhalt.Children.Add(new Ellipse
			{
				Width = 7d,
				Height = 7d,
				Margin = new Thickness(0d, 0d, 7d, 0d),
				VerticalAlignment = VerticalAlignment.Center,
				Fill = (IBrush?)Ressource("PsBrushDanger")
			});

			var pillenText = new TextBlock
			{
				Theme = Thema("Cockpitpillentext"),
				Foreground = (IBrush?)Ressource("PsBrushDanger")
			};
			pillenText.Bind(TextBlock.TextProperty, new Binding("Tempowarnung"));
			pillenInhalt.Children.Add(pillenText);

			var koerper = new Grid
			{
				Margin = new Thickness(0d, 4d, 0d, 0d),
				ColumnDefinitions = new ColumnDefinitions("Auto,*")
			};
			inhalt.Children.Add(koerper);

			// Track, speed arc, limit mark and centre text share one cell and are drawn in the
			// order added, so each later element lies over the earlier ones.
			var anzeige = new Grid
			{
				Width = 112d,
				Height = 112d,
				Margin = new Thickness(0d, 0d, 14d, 0d),
				VerticalAlignment = VerticalAlignment.Center
			};
			Grid.SetColumn(anzeige, 0);
			koerper.Children.Add(anzeige);

			var spur = new Ringbogen { Theme = Thema("RuhigBogen") };
			spur.Classes.Add("spur");
			// The "!" prefix negates the bound value, so the track carries the "leer" class while
			// no game is shown.
			spur.BindClass("leer", new Binding("!ZeigeSpiel"), null);
			anzeige.Children.Add(spur);

			var tempo = new Ringbogen { Theme = Thema("RuhigBogen") };
			tempo.Classes.Add("tempo");
			tempo.BindClass("warn", new Binding("ZeigeTempowarnung"), null);
			// The arc's share comes from Stand.Tempo through the FahrtMass converter; the
			// parameter string is read only by that converter.
			tempo.Bind(Ringbogen.AnteilProperty, MassBindung("Stand.Tempo", "bogenkurz:160"));
			anzeige.Children.Add(tempo);

			var marke = new Ringbogen { Theme = Thema("RuhigBogen") };
			marke.Classes.Add("marke");
			// Start angle and share of the mark both derive from Stand.TempoLimit, so a change of
			// limit moves the mark along the ring.
			marke.Bind(Ringbogen.StartwinkelProperty, MassBindung("Stand.TempoLimit", "winkelkurz:160"));
			marke.Bind(Ringbogen.AnteilProperty, MassBindung("Stand.TempoLimit", "marke"));
			anzeige.Children.Add(marke);

			var mitte = new StackPanel
			{
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				Margin = new Thickness(0d, 6d, 0d, 0d)
			};
			anzeige.Children.Add(mitte);

			var zahl = new TextBlock { Theme = Thema("RuhigZahl") };
			zahl.BindClass("warn", new Binding("ZeigeTempowarnung"), null);
			zahl.Bind(TextBlock.TextProperty, new Binding("Stand.Tempo"));
			mitte.Children.Add(zahl);

			var einheit = new TextBlock
			{
				Theme = Thema("PsMessname"),
				FontSize = 14d,
				HorizontalAlignment = HorizontalAlignment.Center,
				Text = "km/h"
			};
			// The unit and the "kein Spiel" text are bound to opposite values of ZeigeSpiel, so
			// exactly one of them is shown below the number.
			einheit.Bind(Visual.IsVisibleProperty, new Binding("ZeigeSpiel"));
			mitte.Children.Add(einheit);

			var keinSpiel = new TextBlock
			{
				Theme = Thema("PsMessname"),
				FontSize = 14d,
				HorizontalAlignment = HorizontalAlignment.Center
			};
			SetzeText(keinSpiel, "kein Spiel");
			keinSpiel.Bind(Visual.IsVisibleProperty, new Binding("!ZeigeSpiel"));
			mitte.Children.Add(keinSpiel);

			var werte = new StackPanel
			{
				MinWidth = 140d,
				VerticalAlignment = VerticalAlignment.Center
			};
			Grid.SetColumn(werte, 1);
			koerper.Children.Add(werte);

			// Only the last row passes true to drop its divider, and only the Tempomat row gets a
			// class binding for its value.
			werte.Children.Add(BaueMesszeile("Limittext", "Limit", null, false));
			werte.Children.Add(BaueMesszeile("GangText", "Gang", null, false));
			werte.Children.Add(BaueMesszeile("Tempomattext", "Tempomat", "ZeigeTempomat", false));
			werte.Children.Add(BaueMesszeile("Faehretext", "Fähre", null, true));

			return kachel;
		}

		private Border BaueMesszeile(string wertPfad, string textSchluessel, string? tempomatPfad, bool letzte)
		{
			var zeile = new Border { Theme = Thema("RuhigMesszeile") };
			if (letzte)
			{
				// These values override the theme's border and padding for the closing row.
				zeile.BorderThickness = new Thickness(0d, 0d, 0d, 0d);
				zeile.Padding = new Thickness(0d, 7d, 0d, 0d);
			}

			var leiste = new DockPanel();
			zeile.Child = leiste;

			var wert = new TextBlock { Theme = Thema("RuhigMesswert") };
			// The value must be added before the label: a DockPanel gives its last child the
			// remaining space, so the label fills whatever the right-docked value leaves.
			DockPanel.SetDock(wert, Dock.Right);
			if (tempomatPfad != null)
			{
				wert.BindClass("tempomat", new Binding(tempomatPfad), null);
			}
			wert.Bind(TextBlock.TextProperty, new Binding(wertPfad));
			leiste.Children.Add(wert);

			var text = new TextBlock { Theme = Thema("RuhigMesstext") };
			SetzeText(text, textSchluessel);
			leiste.Children.Add(text);

			return zeile;
		}

		/// <summary>
		/// Every gauge binding goes through the FahrtMass resource, with the parameter passed on
		/// unchanged to select the conversion.
		/// </summary>
		private Binding MassBindung(string pfad, string parameter)
		{
			return new Binding(pfad)
			{
				Converter = (IValueConverter?)Ressource("FahrtMass"),
				ConverterParameter = parameter
			};
		}

		private object? Ressource(string schluessel)
		{
			return this.FindResource(schluessel);
		}

		private ControlTheme? Thema(string schluessel)
		{
			// Yields null when the key holds no ControlTheme, which leaves the element without a
			// theme.
			return Ressource(schluessel) as ControlTheme;
		}

		private static void SetzeText(TextBlock ziel, string schluessel)
		{
			// The extension is asked without a service provider; if it returns a binding the text
			// follows it, otherwise the value is set once and a null result leaves the text null.
			object? wert = new TextExtension(schluessel).ProvideValue(null!);
			if (wert is BindingBase bindung)
			{
				ziel.Bind(TextBlock.TextProperty, bindung);
			}
			else
			{
				ziel.Text = wert?.ToString();
			}
		}
	}
}
