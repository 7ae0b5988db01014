/*
 * Builds the visual tree of one entry in a parts list in code, rather than from markup. The header
 * row binds to the part itself. The order form below it is nested in a panel that shows only while
 * the enclosing ListBoxItem is selected, and its DataContext is switched to the model of the
 * ListBox. Inside that form, a quantity slider and a text box both edit Menge, and the delivery
 * and pickup buttons bind their commands and enabled states to that list model. Small helpers look
 * up themes and brushes by resource key for every control they create.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Input;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
/// Werkstatt auf dem Handy: Teile mit Bild und Preis. Unter dem gewählten Teil steht die
/// Bestellung, geliefert gegen Aufschlag oder selbst geholt bei einer Firma in Land und Stadt.
/// </summary>
public partial class HandyWerkstattAnsicht : UserControl
{
	public HandyWerkstattAnsicht()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Ein Eintrag der Teileliste. Die Bestellung darunter zeigt sich nur am gewählten Eintrag
	/// und arbeitet mit dem Modell der Liste, nicht mit dem des Teils.
	/// </summary>
	private Control BaueTeilEintrag()
	{
		var eintrag = new StackPanel();

		// Three columns: the image sits in column 0 by default, the text block takes the remaining
		// width in column 1, and the price keeps its natural width in column 2.
		var kopf = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
		eintrag.Children.Add(kopf);

		var bild = new Image
		{
			Width = 44,
			Height = 44,
			Stretch = Stretch.Uniform,
			VerticalAlignment = VerticalAlignment.Center
		};
		// If the "HwTeilebild" key is not found, Ressource yields null and the binding runs
		// without a converter.
		bild.Bind(Image.SourceProperty, new Binding("Bild") { Converter = Ressource<IValueConverter>("HwTeilebild") });
		kopf.Children.Add(bild);

		var beschriftung = new StackPanel
		{
			Margin = new Thickness(12, 0, 0, 0),
			VerticalAlignment = VerticalAlignment.Center
		};
		Grid.SetColumn(beschriftung, 1);
		kopf.Children.Add(beschriftung);

		var name = Textzeile("PsBody");
		name.FontWeight = FontWeight.SemiBold;
		// Wrapping lets a long name grow downward in the middle column instead of pushing the
		// price off screen.
		name.TextWrapping = TextWrapping.Wrap;
		name.Bind(TextBlock.TextProperty, new Binding("Name"));
		beschriftung.Children.Add(name);

		var beschreibung = Textzeile("Klein");
		beschreibung.Margin = new Thickness(0, 2, 0, 0);
		beschreibung.Bind(TextBlock.TextProperty, new Binding("Gewichtstext"));
		beschriftung.Children.Add(beschreibung);

		var preis = Textzeile("PsBody");
		Grid.SetColumn(preis, 2);
		preis.Margin = new Thickness(10, 0, 0, 0);
		preis.VerticalAlignment = VerticalAlignment.Center;
		preis.Bind(TextBlock.TextProperty, new Binding("Preistext"));
		kopf.Children.Add(preis);

		// This extra panel exists because bestellung's own IsVisible is already bound to
		// ZeigeLager and one property can hold only one binding. Nesting the two elements means
		// the form shows only when both the selection and ZeigeLager allow it.
		var auswahl = new Panel();
		auswahl.Bind(Visual.IsVisibleProperty, new Binding("IsSelected")
		{
			RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBoxItem) }
		});
		eintrag.Children.Add(auswahl);

		var bestellung = new StackPanel();
		auswahl.Children.Add(bestellung);
		// From here down, the DataContext is the model of the enclosing ListBox, not the part.
		// Bindings such as "Menge", "Laender" or "GewaehltesTeil.Preistext" therefore resolve against
		// the list model. The header bindings above ("Name", "Gewichtstext", "Preistext") resolve
		// against the part.
		bestellung.Bind(StyledElement.DataContextProperty, new Binding("DataContext")
		{
			RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBox) }
		});
		// This is the second condition for showing the form. The entry must be selected and the
		// list model must report ZeigeLager.
		bestellung.Bind(Visual.IsVisibleProperty, new Binding("ZeigeLager"));
		bestellung.Margin = new Thickness(0, 12, 0, 0);

		var trenner = new Border
		{
			Height = 1,
			Margin = new Thickness(0, 0, 0, 10),
			Background = Ressource<IBrush>("PsBrushBorder")
		};
		bestellung.Children.Add(trenner);

		// Three runs make up one line, e.g. Preistext "12,50 €" and Bestand 30 give "12,50 € je
		// Stück · 30". OneWay keeps these display runs from writing anything back to the model.
		var stueckpreis = Textzeile("Klein");
		var preisLauf = new Run();
		preisLauf.Bind(Run.TextProperty, new Binding("GewaehltesTeil.Preistext") { Mode = BindingMode.OneWay });
		stueckpreis.Inlines!.Add(preisLauf);
		var trennLauf = new Run();
		SetzeText(trennLauf, Run.TextProperty, " je Stück · ");
		stueckpreis.Inlines!.Add(trennLauf);
		var bestandLauf = new Run();
		bestandLauf.Bind(Run.TextProperty, new Binding("GewaehltesTeil.Bestand") { Mode = BindingMode.OneWay });
		stueckpreis.Inlines!.Add(bestandLauf);
		bestellung.Children.Add(stueckpreis);

		var mengeName = Textzeile("Feldname");
		SetzeText(mengeName, TextBlock.TextProperty, "Menge");
		bestellung.Children.Add(mengeName);

		var mengeZeile = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
		bestellung.Children.Add(mengeZeile);

		// Minimum 1 keeps the slider from offering a quantity of zero.
		var mengeRegler = new Slider
		{
			VerticalAlignment = VerticalAlignment.Center,
			Minimum = 1
		};
		// RangeBase keeps Value within Minimum..Maximum, so a Menge larger than Hoechstmenge shows
		// as the slider at its right end.
		mengeRegler.Bind(RangeBase.MaximumProperty, new Binding("Hoechstmenge"));
		// With snapping to ticks of 1 starting at Minimum 1, the slider only yields whole
		// quantities from 1 up to Hoechstmenge.
		mengeRegler.TickFrequency = 1;
		mengeRegler.IsSnapToTickEnabled = true;
		mengeRegler.Bind(RangeBase.ValueProperty, new Binding("Menge") { Mode = BindingMode.TwoWay });
		mengeZeile.Children.Add(mengeRegler);

		var mengeFeld = new TextBox();
		Grid.SetColumn(mengeFeld, 1);
		mengeFeld.Theme = Ressource<ControlTheme>("PsTextBox");
		mengeFeld.Width = 84;
		mengeFeld.Margin = new Thickness(10, 0, 0, 0);
		mengeFeld.VerticalAlignment = VerticalAlignment.Center;
		mengeFeld.TextAlignment = TextAlignment.Right;
		// The text box and the slider share the same two-way source, so typing a number moves the
		// slider and dragging changes the text. Text that cannot be converted to Menge's type does
		// not reach the model.
		mengeFeld.Bind(TextBox.TextProperty, new Binding("Menge") { Mode = BindingMode.TwoWay });
		mengeZeile.Children.Add(mengeFeld);

		var summe = Textzeile("PsBody");
		summe.Margin = new Thickness(0, 6, 0, 0);
		summe.FontWeight = FontWeight.SemiBold;
		summe.TextWrapping = TextWrapping.Wrap;
		summe.Bind(TextBlock.TextProperty, new Binding("Ladungshinweis"));
		bestellung.Children.Add(summe);

		var lieferHinweis = Textzeile("Klein");
		lieferHinweis.Margin = new Thickness(0, 8, 0, 0);
		lieferHinweis.Bind(TextBlock.TextProperty, new Binding("Hinweis"));
		bestellung.Children.Add(lieferHinweis);

		var fehler = Textzeile("PsError");
		fehler.Margin = new Thickness(0, 6, 0, 0);
		fehler.TextWrapping = TextWrapping.Wrap;
		// The error line is hidden for both null and the empty string. Any other text in Fehler
		// shows it.
		fehler.Bind(Visual.IsVisibleProperty, new Binding("Fehler") { Converter = StringConverters.IsNotNullOrEmpty });
		fehler.Bind(TextBlock.TextProperty, new Binding("Fehler"));
		bestellung.Children.Add(fehler);

		var liefern = new Button();
		liefern.Theme = Ressource<ControlTheme>("PsPrimaryButton");
		liefern.Margin = new Thickness(0, 12, 0, 0);
		liefern.HorizontalAlignment = HorizontalAlignment.Stretch;
		liefern.HorizontalContentAlignment = HorizontalAlignment.Center;
		liefern.Padding = new Thickness(12, 10, 12, 10);
		// In Avalonia a button with a Command also depends on the command's CanExecute, so this
		// button accepts clicks only when KannLiefern is true and the command allows it.
		liefern.Bind(InputElement.IsEnabledProperty, new Binding("KannLiefern"));
		liefern.Bind(Button.CommandProperty, new Binding("LiefernCommand"));
		var liefernText = new TextBlock
		{
			TextWrapping = TextWrapping.Wrap,
			TextAlignment = TextAlignment.Center
		};
		// The label comes entirely from Lieferpreis and wraps, so a long price text stays readable
		// on a narrow phone screen.
		liefernText.Bind(TextBlock.TextProperty, new Binding("Lieferpreis"));
		liefern.Content = liefernText;
		bestellung.Children.Add(liefern);

		var abholenTitel = Textzeile("PsLabel");
		abholenTitel.Margin = new Thickness(0, 16, 0, 0);
		SetzeText(abholenTitel, TextBlock.TextProperty, "Selbst holen");
		bestellung.Children.Add(abholenTitel);

		var abholenFrage = Textzeile("Klein");
		abholenFrage.Margin = new Thickness(0, 4, 0, 0);
		SetzeText(abholenFrage, TextBlock.TextProperty, "Wo liegen die Teile?");
		bestellung.Children.Add(abholenFrage);

		var landName = Textzeile("Feldname");
		SetzeText(landName, TextBlock.TextProperty, "Land");
		bestellung.Children.Add(landName);

		var land = Auswahlliste();
		land.Bind(ItemsControl.ItemsSourceProperty, new Binding("Laender"));
		// SelectedItem is two-way, so picking a country writes GewaehltesLand back to the list
		// model.
		land.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("GewaehltesLand") { Mode = BindingMode.TwoWay });
		bestellung.Children.Add(land);

		var stadtName = Textzeile("Feldname");
		SetzeText(stadtName, TextBlock.TextProperty, "Stadt");
		bestellung.Children.Add(stadtName);

		var stadt = Auswahlliste();
		// Each city item is displayed through its Stadt member passed through Anzeige.Stadt. The
		// selected item written to Abholstadt is the whole item, not only that displayed value.
		stadt.DisplayMemberBinding = new Binding("Stadt") { Converter = Anzeige.Stadt };
		stadt.Bind(ItemsControl.ItemsSourceProperty, new Binding("Abholstaedte"));
		stadt.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Abholstadt") { Mode = BindingMode.TwoWay });
		bestellung.Children.Add(stadt);

		var firmaName = Textzeile("Feldname");
		SetzeText(firmaName, TextBlock.TextProperty, "Firma");
		bestellung.Children.Add(firmaName);

		var firma = Auswahlliste();
		// Firms are displayed by their Anzeige property. Abholfirma receives the whole selected
		// item.
		firma.DisplayMemberBinding = new Binding("Anzeige");
		firma.Bind(ItemsControl.ItemsSourceProperty, new Binding("Abholfirmen"));
		firma.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Abholfirma") { Mode = BindingMode.TwoWay });
		bestellung.Children.Add(firma);

		var firmenLaden = Textzeile("Klein");
		firmenLaden.Margin = new Thickness(0, 4, 0, 0);
		// This note is visible only while LaedtFirmen is true.
		firmenLaden.Bind(Visual.IsVisibleProperty, new Binding("LaedtFirmen"));
		SetzeText(firmenLaden, TextBlock.TextProperty, "Firmen werden geladen.");
		bestellung.Children.Add(firmenLaden);

		var kennungHinweis = Textzeile("Klein");
		kennungHinweis.Margin = new Thickness(0, 4, 0, 0);
		SetzeText(kennungHinweis, TextBlock.TextProperty, "Heißen zwei Firmen fast gleich, unterscheidet sie die Kennung in Klammern.");
		bestellung.Children.Add(kennungHinweis);

		var abholHinweis = Textzeile("Klein");
		abholHinweis.Margin = new Thickness(0, 8, 0, 0);
		abholHinweis.Bind(TextBlock.TextProperty, new Binding("Abholtext"));
		bestellung.Children.Add(abholHinweis);

		var abholen = new Button();
		abholen.Theme = Ressource<ControlTheme>("PsQuietButton");
		abholen.Margin = new Thickness(0, 10, 0, 0);
		abholen.HorizontalAlignment = HorizontalAlignment.Stretch;
		abholen.HorizontalContentAlignment = HorizontalAlignment.Center;
		abholen.Padding = new Thickness(12, 10, 12, 10);
		// Enabled state is bound to KannHolen separately from the command, as with the delivery
		// button.
		abholen.Bind(InputElement.IsEnabledProperty, new Binding("KannHolen"));
		abholen.Bind(Button.CommandProperty, new Binding("HolenCommand"));
		var abholenText = new TextBlock
		{
			TextWrapping = TextWrapping.Wrap,
			TextAlignment = TextAlignment.Center
		};
		// As with delivery, the label text comes from the model, here from Holpreis.
		abholenText.Bind(TextBlock.TextProperty, new Binding("Holpreis"));
		abholen.Content = abholenText;
		bestellung.Children.Add(abholen);

		var erklaerung = Textzeile("Klein");
		erklaerung.Margin = new Thickness(0, 10, 0, 0);
		// Static text only. The surcharge and times it mentions are not computed in this method.
		SetzeText(erklaerung, TextBlock.TextProperty, "Liefern lassen kostet zwanzig Prozent Aufschlag. Erst wird verpackt, je größer die Menge desto länger, danach zwei Stunden Fahrt. Selbst holen kostet nur die Teile und geht sofort los: nimm im Spiel genau die Fracht und Menge, die an der Bestellung stehen, vom Lieferanten in die Stadt der Niederlassung.");
		bestellung.Children.Add(erklaerung);

		// The root holds the header grid first and the selection-dependent panel second, so the
		// form opens directly beneath the chosen part.
		return eintrag;
	}

	/// <summary>
	/// The theme comes from the key passed in. If the key is missing, Theme stays null and the
	/// TextBlock falls back to its default look.
	/// </summary>
	private TextBlock Textzeile(string thema)
	{
		return new TextBlock { Theme = Ressource<ControlTheme>(thema) };
	}

	/// <summary>
	/// The dropdown height is capped at 320 so long country, city or firm lists scroll instead of
	/// filling the phone screen.
	/// </summary>
	private ComboBox Auswahlliste()
	{
		return new ComboBox
		{
			Theme = Ressource<ControlTheme>("PsComboBox"),
			HorizontalAlignment = HorizontalAlignment.Stretch,
			MaxDropDownHeight = 320
		};
	}

	/// <summary>
	/// FindResource searches this control, its ancestors and the application resources. A missing
	/// key or an object of a different type both end as null through the "as" cast.
	/// </summary>
	private T? Ressource<T>(string schluessel) where T : class
	{
		return this.FindResource(schluessel) as T;
	}
}
