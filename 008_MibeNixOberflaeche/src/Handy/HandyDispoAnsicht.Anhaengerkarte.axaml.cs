/*
 * Builds, in code rather than markup, the data template for one trailer card in the phone dispatch
 * view, together with the small lookup helpers it uses. Each card reads its values by binding to
 * its item's DataContext. A toggle header expands or collapses the planning area, and nested
 * panels show or hide on boolean properties of the item. Buttons take their commands from the
 * DataContext of the enclosing HandyDispoAnsicht and pass the card's item as parameter. Themes,
 * brushes and nested templates are resource lookups from this control, so their keys must be
 * reachable from it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Handy-Dispo: Vollbild im Handy-Ton, mit eigenem Kennzeichen oben und der Kette darunter.</summary>
public partial class HandyDispoAnsicht : UserControl
{
	/// <summary>
	/// Loads the markup half of this partial class, where resources for the lookups below can be
	/// defined.
	/// </summary>
	public HandyDispoAnsicht() => InitializeComponent();

	/// <summary>Pfeil am Kartenkopf: aufgeklappt nach unten, zugeklappt nach oben.</summary>
	public static IValueConverter Pfeil { get; } = new FuncValueConverter<bool, string>(nachUnten => nachUnten ? "↓" : "↑");

	/// <summary>Karte eines Anhängers: Kopf mit Kennzeichen und Stand, aufgeklappt die Planung.</summary>
	public IDataTemplate Anhaengerkarte => new FuncDataTemplate<object>((_, _) => BaueAnhaengerkarte());

	/// <summary>
	/// Every Thema, Pinsel and Vorlage call resolves against this view, not against the card being
	/// built. A missing key yields null, which leaves that control with its default theme, brush or
	/// template.
	/// </summary>
	private Control BaueAnhaengerkarte()
	{
		var karte = new Border { Theme = Thema("Handykarte") };
		var inhalt = new StackPanel();
		karte.Child = inhalt;

		// Kopf zum Auf- und Zuklappen
		var kopf = new ToggleButton { Theme = Thema("Trailerkopf") };
		// Two-way, so tapping the header writes IstAufgeklappt back to the item. The arrow and the
		// planning panel read the same property, so all three stay in step.
		kopf.Bind(ToggleButton.IsCheckedProperty, new Binding("IstAufgeklappt") { Mode = BindingMode.TwoWay });
		inhalt.Children.Add(kopf);

		// The details column takes the remaining width; the arrow column is only as wide as the
		// arrow.
		var kopfRaster = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
		kopf.Content = kopfRaster;

		var angaben = new StackPanel();
		kopfRaster.Children.Add(angaben);

		var zeile = new StackPanel { Orientation = Orientation.Horizontal };
		angaben.Children.Add(zeile);

		var schild = new Kennzeichenschild { Schildhoehe = 30, VerticalAlignment = VerticalAlignment.Center };
		// Bound one way explicitly, so the plate control never writes back to the item's
		// Kennzeichen, whatever the property's default binding mode is.
		schild.Bind(Kennzeichenschild.KennzeichenProperty, new Binding("Kennzeichen") { Mode = BindingMode.OneWay });
		schild.Bind(Kennzeichenschild.LandProperty, new Binding("Land"));
		zeile.Children.Add(schild);

		var stand = new Border { Theme = Thema("Standabzeichen") };
		// Each class is present only while Status equals the given string. For example, Status
		// "fährt" sets class faehrt and clears verplant, and any other status leaves both off.
		// Class names use the ASCII spelling, while the compared status keeps the umlaut.
		stand.BindClass("verplant", Gleich("verplant"), null);
		stand.BindClass("faehrt", Gleich("fährt"), null);
		zeile.Children.Add(stand);

		var standText = new TextBlock { Theme = Thema("Standschrift") };
		// The text gets the same two classes as the badge, so its theme can colour it to match.
		standText.BindClass("verplant", Gleich("verplant"), null);
		standText.BindClass("faehrt", Gleich("fährt"), null);
		standText.Bind(TextBlock.TextProperty, new Binding("Status"));
		stand.Child = standText;

		var standort = new TextBlock { Theme = Thema("Klein"), Margin = new Thickness(0, 6, 0, 0), Foreground = Pinsel("PsBrushAccentBright") };
		standort.Bind(TextBlock.TextProperty, new Binding("Standort"));
		angaben.Children.Add(standort);

		var fahrt = new TextBlock { Theme = Thema("Klein"), FontWeight = FontWeight.SemiBold };
		fahrt.Bind(TextBlock.TextProperty, new Binding("Fahrtbeschreibung"));
		// The trip line disappears whenever HatFahrt is false.
		fahrt.Bind(Visual.IsVisibleProperty, new Binding("HatFahrt"));
		angaben.Children.Add(fahrt);

		var fahrer = new TextBlock { Theme = Thema("Klein") };
		// The {0} in the pattern returned by Text is where the driver value is inserted.
		fahrer.Bind(TextBlock.TextProperty, new Binding("Fahrer") { StringFormat = Text("Fahrer: {0}") });
		angaben.Children.Add(fahrer);

		var pfeil = new TextBlock
		{
			Theme = Thema("PsBody"),
			Margin = new Thickness(10, 0, 4, 0),
			VerticalAlignment = VerticalAlignment.Center,
			FontSize = 18,
			Foreground = Pinsel("PsBrushTextMuted"),
		};
		// Places the arrow in the Auto column, to the right of the details.
		Grid.SetColumn(pfeil, 1);
		pfeil.Bind(TextBlock.TextProperty, new Binding("IstAufgeklappt") { Converter = Pfeil });
		kopfRaster.Children.Add(pfeil);

		// Aufgeklappter Teil
		var planung = new StackPanel();
		// While collapsed, the planning area stays in the tree but is hidden.
		planung.Bind(Visual.IsVisibleProperty, new Binding("IstAufgeklappt"));
		inhalt.Children.Add(planung);

		var hinweis = new TextBlock { Theme = Thema("Klein"), Margin = new Thickness(0, 6, 0, 0) };
		hinweis.Bind(TextBlock.TextProperty, new Binding("Hinweis"));
		planung.Children.Add(hinweis);

		// Fester Fahrer
		var fester = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
		// The whole fixed-driver block, including its change controls, hides when HatFestenFahrer
		// is false.
		fester.Bind(Visual.IsVisibleProperty, new Binding("HatFestenFahrer"));
		planung.Children.Add(fester);

		var festerText = new TextBlock { Theme = Thema("Klein") };
		festerText.Bind(TextBlock.TextProperty, new Binding("FesterFahrerText"));
		fester.Children.Add(festerText);

		var aendern = new ToggleButton
		{
			Theme = Thema("PsAufklappknopf"),
			Margin = new Thickness(0, 6, 0, 0),
			MinHeight = 44,
			Padding = new Thickness(14, 8, 14, 8),
			HorizontalAlignment = HorizontalAlignment.Left,
			Content = Text("Festen Fahrer ändern"),
		};
		// Two-way toggle that sets FahrerWechselOffen, which opens or closes the change panel
		// below.
		aendern.Bind(ToggleButton.IsCheckedProperty, new Binding("FahrerWechselOffen") { Mode = BindingMode.TwoWay });
		fester.Children.Add(aendern);

		var wechsel = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
		wechsel.Bind(Visual.IsVisibleProperty, new Binding("FahrerWechselOffen"));
		fester.Children.Add(wechsel);

		// Entries show their Name. The selection is written two-way into NeuerFesterFahrer and
		// stays there until the save button runs its command.
		var festeWahl = new ComboBox { Theme = Thema("PsComboBox"), MaxDropDownHeight = 320, DisplayMemberBinding = new Binding("Name") };
		festeWahl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Fahrerliste"));
		festeWahl.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("NeuerFesterFahrer") { Mode = BindingMode.TwoWay });
		wechsel.Children.Add(festeWahl);

		var speichern = new Button
		{
			Theme = Thema("PsQuietButton"),
			Margin = new Thickness(0, 8, 0, 0),
			MinHeight = 44,
			HorizontalAlignment = HorizontalAlignment.Stretch,
			HorizontalContentAlignment = HorizontalAlignment.Center,
			Content = Text("Speichern"),
		};
		// The command comes from the view's DataContext via Befehl. The path-less binding on the
		// next line passes the card's own DataContext, so the shared command knows which trailer
		// is meant.
		speichern.Bind(Button.CommandProperty, Befehl("FestenFahrerSpeichernCommand"));
		speichern.Bind(Button.CommandParameterProperty, new Binding());
		wechsel.Children.Add(speichern);

		// Geplante Kette
		var kette = new ItemsControl { Margin = new Thickness(0, 10, 0, 0), ItemTemplate = Vorlage("Kettenglied") };
		kette.Bind(ItemsControl.ItemsSourceProperty, new Binding("Kette"));
		planung.Children.Add(kette);

		var leer = new TextBlock { Theme = Thema("Klein"), Margin = new Thickness(32, 2, 0, 0), Text = Text("Noch keine Fahrt geplant.") };
		// The leading ! negates the bound value, so the note shows exactly when HatKette is false.
		leer.Bind(Visual.IsVisibleProperty, new Binding("!HatKette"));
		planung.Children.Add(leer);

		// Nächste Fahrt planen
		var planen = new ToggleButton
		{
			Theme = Thema("PsAufklappknopf"),
			Margin = new Thickness(0, 12, 0, 0),
			MinHeight = 44,
			Padding = new Thickness(14, 10, 14, 10),
			HorizontalAlignment = HorizontalAlignment.Stretch,
			HorizontalContentAlignment = HorizontalAlignment.Center,
			Content = Text("Nächste Fahrt planen"),
		};
		planen.Bind(Visual.IsVisibleProperty, new Binding("KannPlanen"));
		// Two-way, so this toggle both shows and records whether the choice panel is open.
		planen.Bind(ToggleButton.IsCheckedProperty, new Binding("PlanungOffen") { Mode = BindingMode.TwoWay });
		planung.Children.Add(planen);

		var wahl = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
		// Both values must be true. If PlanungOffen is still true but KannPlanen turns false, the
		// choices hide along with the toggle.
		wahl.Bind(Visual.IsVisibleProperty, new MultiBinding
		{
			Converter = BoolConverters.And,
			Bindings = { new Binding("KannPlanen"), new Binding("PlanungOffen") },
		});
		planung.Children.Add(wahl);

		var fahrerWahl = new StackPanel();
		// The driver picker appears only when the item reports BrauchtFahrer.
		fahrerWahl.Bind(Visual.IsVisibleProperty, new Binding("BrauchtFahrer"));
		fahrerWahl.Margin = new Thickness(0, 0, 0, 10);
		wahl.Children.Add(fahrerWahl);

		fahrerWahl.Children.Add(new TextBlock { Theme = Thema("Feldname"), Margin = new Thickness(0, 0, 0, 5), Text = Text("Fahrer für die Fahrt") });

		var fahrtFahrer = new ComboBox { Theme = Thema("PsComboBox"), MaxDropDownHeight = 320, DisplayMemberBinding = new Binding("Name") };
		fahrtFahrer.Bind(ItemsControl.ItemsSourceProperty, new Binding("Fahrerauswahl"));
		// This list comes from Fahrerauswahl, separate from the fixed-driver list Fahrerliste, and
		// the choice lands in FahrerFuerFahrt.
		fahrtFahrer.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("FahrerFuerFahrt") { Mode = BindingMode.TwoWay });
		fahrerWahl.Children.Add(fahrtFahrer);

		wahl.Children.Add(new TextBlock { Theme = Thema("Klein"), Margin = new Thickness(0, 0, 0, 8), Text = Text("Tippe auf ein Ziel, dann wird die Fahrt sofort eingeplant.") });

		// Destinations and empty trips are rendered by the resource templates Zielwahl and
		// Leerwahl.
		var ziele = new ItemsControl { ItemTemplate = Vorlage("Zielwahl") };
		ziele.Bind(ItemsControl.ItemsSourceProperty, new Binding("Ziele"));
		wahl.Children.Add(ziele);

		var leerfahrten = new ItemsControl { ItemTemplate = Vorlage("Leerwahl") };
		leerfahrten.Bind(ItemsControl.ItemsSourceProperty, new Binding("Leerfahrten"));
		wahl.Children.Add(leerfahrten);

		// Uses the same pattern as the other buttons: the command sits on the view, and the
		// parameter is this card's item.
		var eigeneFracht = new Button { Theme = Thema("Wahlkarte") };
		eigeneFracht.Bind(Button.CommandProperty, Befehl("EigeneFrachtCommand"));
		eigeneFracht.Bind(Button.CommandParameterProperty, new Binding());
		wahl.Children.Add(eigeneFracht);

		// Plus sign on the left at its natural width; title and departure text fill the rest.
		var frachtRaster = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
		eigeneFracht.Content = frachtRaster;

		frachtRaster.Children.Add(new TextBlock
		{
			Theme = Thema("PsBody"),
			Margin = new Thickness(4, 0, 14, 0),
			VerticalAlignment = VerticalAlignment.Center,
			FontSize = 24,
			Foreground = Pinsel("PsBrushFahrt"),
			Text = "+",
		});

		var frachtAngaben = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
		Grid.SetColumn(frachtAngaben, 1);
		frachtRaster.Children.Add(frachtAngaben);

		frachtAngaben.Children.Add(new TextBlock
		{
			Theme = Thema("PsBody"),
			FontWeight = FontWeight.SemiBold,
			Foreground = Pinsel("PsBrushFahrt"),
			Text = Text("Eigene Fracht"),
		});

		var abfahrt = new TextBlock { Theme = Thema("Klein") };
		// The pattern from Text supplies the wording; {0} takes Abfahrtsort.
		abfahrt.Bind(TextBlock.TextProperty, new Binding("Abfahrtsort") { StringFormat = Text("ab {0}, ohne Leerfahrt anhängen") });
		frachtAngaben.Children.Add(abfahrt);

		// Aktionen
		var nebenaktion = new Button
		{
			Theme = Thema("PsQuietButton"),
			Margin = new Thickness(0, 8, 0, 0),
			HorizontalAlignment = HorizontalAlignment.Stretch,
			HorizontalContentAlignment = HorizontalAlignment.Center,
			Foreground = Pinsel("PsBrushAccentBright"),
		};
		// Caption and visibility come from the item, while the command comes from the view.
		nebenaktion.Bind(ContentControl.ContentProperty, new Binding("NebenaktionText"));
		nebenaktion.Bind(Visual.IsVisibleProperty, new Binding("HatNebenaktion"));
		nebenaktion.Bind(Button.CommandProperty, Befehl("NebenaktionCommand"));
		nebenaktion.Bind(Button.CommandParameterProperty, new Binding());
		planung.Children.Add(nebenaktion);

		var fahrtaktion = new Button
		{
			Theme = Thema("PsQuietButton"),
			Margin = new Thickness(0, 8, 0, 0),
			HorizontalAlignment = HorizontalAlignment.Stretch,
			HorizontalContentAlignment = HorizontalAlignment.Center,
			Foreground = Pinsel("PsBrushFahrt"),
		};
		fahrtaktion.Bind(ContentControl.ContentProperty, new Binding("FahrtaktionText"));
		// Shown only while HatFahrtaktion is true, with its caption taken from FahrtaktionText.
		fahrtaktion.Bind(Visual.IsVisibleProperty, new Binding("HatFahrtaktion"));
		fahrtaktion.Bind(Button.CommandProperty, Befehl("FahrtaktionCommand"));
		fahrtaktion.Bind(Button.CommandParameterProperty, new Binding());
		planung.Children.Add(fahrtaktion);

		var abziehen = new Button
		{
			Theme = Thema("PsQuietButton"),
			Margin = new Thickness(0, 8, 0, 0),
			HorizontalAlignment = HorizontalAlignment.Stretch,
			HorizontalContentAlignment = HorizontalAlignment.Center,
			Foreground = Pinsel("PsBrushDanger"),
			Content = Text("Vom Auftrag abziehen"),
		};
		// Shown only while KannAbziehen is true.
		abziehen.Bind(Visual.IsVisibleProperty, new Binding("KannAbziehen"));
		abziehen.Bind(Button.CommandProperty, Befehl("AbziehenCommand"));
		abziehen.Bind(Button.CommandParameterProperty, new Binding());
		planung.Children.Add(abziehen);

		return karte;
	}

	/// <summary>
	/// The as-cast returns null instead of throwing when the key is missing or holds a resource of
	/// another type.
	/// </summary>
	private ControlTheme? Thema(string schluessel) => this.FindResource(schluessel) as ControlTheme;

	private IBrush? Pinsel(string schluessel) => this.FindResource(schluessel) as IBrush;

	private IDataTemplate? Vorlage(string schluessel) => this.FindResource(schluessel) as IDataTemplate;

	/// <summary>
	/// Builds a TextExtension for the pattern and calls ProvideValue with no service provider. A
	/// null result passes through the cast, but a non-string result throws InvalidCastException.
	/// </summary>
	private static string Text(string vorlage) => (string)new TextExtension(vorlage).ProvideValue(null!);

	/// <summary>Befehl am <see cref="DispoViewModel"/> der Ansicht.</summary>
	private static Binding Befehl(string befehl) => new($"DataContext.{befehl}")
	{
		RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(HandyDispoAnsicht) },
	};

	/// <summary>
	/// Compares Status with the given string through ObjectConverters.Equal. For example,
	/// Gleich("verplant") yields true only while Status is "verplant".
	/// </summary>
	private static Binding Gleich(string stand) => new("Status")
	{
		Converter = ObjectConverters.Equal,
		ConverterParameter = stand,
	};
}
