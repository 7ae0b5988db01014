/*
 * Builds the survey admin panel entirely in code. The panel has a header with a survey picker and
 * two buttons, a row that shows either an empty-state hint or the chosen survey's status,
 * per-question star tiles, and free-text answer columns. Three dialogs sit over a shade. Every
 * shown value and every button action is a Binding to a property name on the DataContext, so the
 * view model must expose exactly these names. The helpers at the bottom look up styles, brushes
 * and fonts by key, so they only work once the merged AdminStile dictionary is in Resources.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Companies;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class UmfragenTeil: UserControl
{
	/// <summary>
	/// Resources are assigned before anything else because Vorlage, Pinsel and Schrift resolve keys
	/// through FindResource. The empty hint and the status panel both occupy row 1, and
	/// KeineUmfragen and ZeigeAuswertung decide which appears. The shade and the three dialogs are
	/// added to the root Grid after the content grid, so they are drawn over it.
	/// </summary>
	void InitializeComponent()
	{
		var ressourcen = new ResourceDictionary();
		ressourcen.MergedDictionaries.Add(AdminStile.Laden());
		Resources = ressourcen;

		var wurzel = new Grid();
		Content = wurzel;

		var inhalt = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*") };
		wurzel.Children.Add(inhalt);

		// Kopfzeile mit Auswahl und Knöpfen
		var kopf = new DockPanel { Margin = new Thickness(0, 0, 0, 14) };
		Grid.SetRow(kopf, 0);
		inhalt.Children.Add(kopf);

		var knopfleiste = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			VerticalAlignment = VerticalAlignment.Top,
			Margin = new Thickness(16, 0, 0, 0),
		};
		DockPanel.SetDock(knopfleiste, Dock.Right);
		kopf.Children.Add(knopfleiste);

		knopfleiste.Children.Add(new ComboBox
		{
			Theme = Vorlage("PsComboBox"),
			Width = 320,
			VerticalAlignment = VerticalAlignment.Center,
			[!ItemsControl.ItemsSourceProperty] = new Binding("Umfrageliste"),
			[!SelectingItemsControl.SelectedItemProperty] = new Binding("GewaehlteUmfrage") { Mode = BindingMode.TwoWay },
			ItemTemplate = new FuncDataTemplate<Umfragezeile>((_, _) => BaueUmfragezeile()),
		});

		var auffrischen = Knopf("Adminknopf", new Thickness(12, 6), "Auffrischen", "LadeUmfragenCommand");
		auffrischen.Margin = new Thickness(8, 0, 0, 0);
		auffrischen.VerticalAlignment = VerticalAlignment.Center;
		knopfleiste.Children.Add(auffrischen);

		var neueUmfrage = Knopf("PsPrimaryButton", new Thickness(16, 8), "Neue Umfrage", "OeffneNeueUmfrageCommand");
		neueUmfrage.Margin = new Thickness(8, 0, 0, 0);
		neueUmfrage.VerticalAlignment = VerticalAlignment.Center;
		knopfleiste.Children.Add(neueUmfrage);

		kopf.Children.Add(new TextBlock
		{
			Theme = Vorlage("PsBody"),
			MaxWidth = 760,
			HorizontalAlignment = HorizontalAlignment.Left,
			TextWrapping = TextWrapping.Wrap,
			Text = "Oben die Sterne jeder Frage auf einen Blick. Darunter jede Freitext-Antwort als Karte. Sortiere sie in Lob, Wunsch oder Fehler, antworte dem Fahrer und lege sie dann bei Erledigt ab.",
		});

		// Hinweis, solange es keine Umfrage gibt
		var leer = Beschriftung("PsFont", 12.5, "PsBrushTextQuiet");
		leer.Margin = new Thickness(0, 0, 0, 14);
		leer.Text = "Noch keine Umfrage. Mit \"Neue Umfrage\" legst du die erste an.";
		leer[!Visual.IsVisibleProperty] = new Binding("KeineUmfragen");
		Grid.SetRow(leer, 1);
		inhalt.Children.Add(leer);

		// Zustand der gewählten Umfrage
		var zustand = new DockPanel
		{
			Margin = new Thickness(0, 0, 0, 14),
			[!Visual.IsVisibleProperty] = new Binding("ZeigeAuswertung"),
		};
		Grid.SetRow(zustand, 1);
		inhalt.Children.Add(zustand);

		var schliessen = Knopf("PsGefahrButton", new Thickness(12, 6), "Umfrage schließen", "FrageUmfrageSchliessenCommand");
		schliessen.VerticalAlignment = VerticalAlignment.Center;
		schliessen[!Button.CommandParameterProperty] = new Binding("GewaehlteUmfrage");
		schliessen[!Visual.IsVisibleProperty] = new Binding("KannUmfrageSchliessen");
		DockPanel.SetDock(schliessen, Dock.Right);
		zustand.Children.Add(schliessen);

		var zustandszeile = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
		zustand.Children.Add(zustandszeile);
		zustandszeile.Children.Add(Marke("PsBrushFahrtRand", "PsBrushFahrt", "Auswertung.Aktiv"));
		zustandszeile.Children.Add(Marke("PsBrushBorder", "PsBrushTextQuiet", "!Auswertung.Aktiv"));

		var antwortenzahl = Beschriftung("PsFont", 12.5, "PsBrushTextQuiet");
		antwortenzahl.VerticalAlignment = VerticalAlignment.Center;
		antwortenzahl[!TextBlock.TextProperty] = new Binding("Auswertung.Ruecklauftext");
		zustandszeile.Children.Add(antwortenzahl);

		// Sterne je Frage
		var auswertungen = new ItemsControl
		{
			Margin = new Thickness(0, 0, 0, 4),
			[!ItemsControl.ItemsSourceProperty] = new Binding("Umfragekacheln"),
			[!Visual.IsVisibleProperty] = new Binding("HatUmfragekacheln"),
			ItemsPanel = new FuncTemplate<Panel?>(BaueAuswertungsPanel),
			ItemTemplate = new FuncDataTemplate<Umfragefrageauswertung>((_, _) => Vorlagen.BaueUmfrageKarte()),
		};
		Grid.SetRow(auswertungen, 2);
		inhalt.Children.Add(auswertungen);

		// Freitext-Antworten in Spalten
		var spalten = new ItemsControl
		{
			[!ItemsControl.ItemsSourceProperty] = new Binding("Umfragespalten"),
			ItemsPanel = new FuncTemplate<Panel?>(BaueSpaltenleiste),
			ItemTemplate = new FuncDataTemplate<Umfragespaltenblock>((_, _) => BaueSpalte()),
		};
		Grid.SetRow(spalten, 3);
		inhalt.Children.Add(spalten);

		// Schleier hinter den Dialogen
		var schleier = new Border
		{
			Background = Pinsel("PsBrushSchleier"),
			[!Visual.IsVisibleProperty] = new Binding("ZeigeUmfragedialog"),
		};
		schleier.PointerPressed += AufSchleierGeklickt;
		wurzel.Children.Add(schleier);

		wurzel.Children.Add(BaueNeueUmfrageDialog());
		wurzel.Children.Add(BaueSchliessenDialog());
		wurzel.Children.Add(BaueAntwortDialog());
	}

	/// <summary>
	/// The dialog is shown by the ZeigeNeueUmfrage binding. The content scrolls because the list of
	/// questions can grow until KannFrageDazu turns false.
	/// </summary>
	Border BaueNeueUmfrageDialog()
	{
		var dialog = Dialog(600, "ZeigeNeueUmfrage");
		var feld = new StackPanel();
		// The ScrollViewer wraps the field stack so a long question list stays reachable inside
		// the fixed-width dialog.
		dialog.Child = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = feld };

		feld.Children.Add(Dialogtitel("Neue Umfrage"));

		var hinweis = Beschriftung("PsFont", 12.5, "PsBrushTextQuiet");
		hinweis.Margin = new Thickness(0, 4, 0, 0);
		hinweis.TextWrapping = TextWrapping.Wrap;
		hinweis.Text = "Sie kommt bei jedem App-Start als Fenster, bis der Fahrer abschickt. \"Später\" schiebt sie zum nächsten Start.";
		feld.Children.Add(hinweis);

		feld.Children.Add(Feldtitel("Titel"));
		feld.Children.Add(Eingabe(140, "NeueUmfrageTitel"));

		feld.Children.Add(Feldtitel("Einleitung, ein bis zwei Sätze"));
		// The introduction gets a fixed 80-pixel height; Mehrzeilig then lets it take line breaks
		// and scroll inside that height.
		var einleitung = Eingabe(1000, "NeueUmfrageEinleitung");
		einleitung.Height = 80;
		Mehrzeilig(einleitung);
		feld.Children.Add(einleitung);

		feld.Children.Add(new TextBlock
		{
			Theme = Vorlage("PsLabel"),
			FontSize = 11,
			Margin = new Thickness(0, 14, 0, 0),
			Text = "FRAGEN",
		});

		feld.Children.Add(new ItemsControl
		{
			[!ItemsControl.ItemsSourceProperty] = new Binding("NeueFragen"),
			ItemTemplate = new FuncDataTemplate<Neuefrage>((_, _) => BaueNeueFrage()),
		});

		var fragenzeile = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
		var frageDazu = Knopf("Adminknopf", new Thickness(12, 6), "Frage dazu", "FrageHinzufuegenCommand");
		// The add button is disabled through KannFrageDazu rather than hidden, so it stays in
		// place next to the count text.
		frageDazu[!InputElement.IsEnabledProperty] = new Binding("KannFrageDazu");
		fragenzeile.Children.Add(frageDazu);
		var fragenhinweis = Beschriftung("PsFont", 12.5, "PsBrushTextQuiet");
		fragenhinweis.Margin = new Thickness(10, 0, 0, 0);
		fragenhinweis.VerticalAlignment = VerticalAlignment.Center;
		fragenhinweis[!TextBlock.TextProperty] = new Binding("Fragenzahltext");
		fragenzeile.Children.Add(fragenhinweis);
		feld.Children.Add(fragenzeile);

		// Fusszeile keeps argument order, so cancel sits left of the start button.
		feld.Children.Add(Fusszeile(
			Abbrechen("VerwirfNeueUmfrageCommand"),
			Knopf("PsPrimaryButton", new Thickness(16, 8), "Umfrage starten", "UmfrageAnlegenCommand")));

		return dialog;
	}

	Border BaueSchliessenDialog()
	{
		var dialog = Dialog(480, "ZeigeUmfrageschliessfrage");
		var feld = new StackPanel();
		dialog.Child = feld;

		feld.Children.Add(Dialogtitel("Umfrage schließen?"));

		var hinweis = Beschriftung("PsFont", 12.5, "PsBrushTextQuiet");
		hinweis.Margin = new Thickness(0, 4, 0, 0);
		hinweis.TextWrapping = TextWrapping.Wrap;
		// The text is built from three runs so the bound survey title appears between literal
		// quotation marks.
		hinweis.Inlines!.Add(new Run("\""));
		// OneWay because the dialog only displays the title.
		hinweis.Inlines.Add(new Run { [!Run.TextProperty] = new Binding("ZuSchliessendeUmfrage.Titel") { Mode = BindingMode.OneWay } });
		hinweis.Inlines.Add(new Run("\" kommt dann bei keinem Fahrer mehr. Die Antworten bleiben, die Auswertung auch. Wieder öffnen geht nicht, dafür eine neue anlegen."));
		feld.Children.Add(hinweis);

		feld.Children.Add(Fusszeile(
			Abbrechen("VerwirfUmfrageSchliessenCommand"),
			Knopf("PsGefahrButton", new Thickness(16, 8), "Schließen", "UmfrageSchliessenCommand")));

		return dialog;
	}

	Border BaueAntwortDialog()
	{
		var dialog = Dialog(520, "ZeigeUmfrageantwort");
		var feld = new StackPanel();
		dialog.Child = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = feld };

		// Passing null leaves Text unset so the binding below supplies it.
		var titel = Dialogtitel(null);
		// If Von is "Fahrer 7", the title reads "Antwort an Fahrer 7".
		titel[!TextBlock.TextProperty] = new Binding("UmfrageantwortZiel.Von") { StringFormat = "Antwort an {0}" };
		feld.Children.Add(titel);

		var karte = new StackPanel();
		feld.Children.Add(new Border
		{
			Margin = new Thickness(0, 10, 0, 0),
			Padding = new Thickness(10, 8),
			CornerRadius = new CornerRadius(10),
			BorderThickness = new Thickness(1),
			BorderBrush = Pinsel("PsBrushBorder"),
			Background = Pinsel("PsBrushSurface"),
			Child = karte,
		});

		var frage = Beschriftung("PsFont", 11.5, "PsBrushTextQuiet");
		frage[!TextBlock.TextProperty] = new Binding("UmfrageantwortZiel.Kopf");
		karte.Children.Add(frage);

		var antwort = Beschriftung("PsFont", 13, "PsBrushTextPrimary");
		antwort.Margin = new Thickness(0, 2, 0, 0);
		// A 72-pixel cap with wrapping and character ellipsis keeps a long driver answer from
		// pushing the input fields out of view.
		antwort.MaxHeight = 72;
		antwort.TextWrapping = TextWrapping.Wrap;
		antwort.TextTrimming = TextTrimming.CharacterEllipsis;
		antwort[!TextBlock.TextProperty] = new Binding("UmfrageantwortZiel.Text");
		karte.Children.Add(antwort);

		feld.Children.Add(Feldtitel("Titel"));
		feld.Children.Add(Eingabe(140, "UmfrageantwortTitel"));

		feld.Children.Add(Feldtitel("Deine Antwort, kommt ins Postfach des Fahrers"));
		// The reply body allows up to 4000 characters, against 140 for the title.
		var text = Eingabe(4000, "UmfrageantwortText");
		text.MinHeight = 96;
		Mehrzeilig(text);
		feld.Children.Add(text);

		feld.Children.Add(Fusszeile(
			Abbrechen("VerwirfUmfrageantwortCommand"),
			Knopf("PsPrimaryButton", new Thickness(16, 8), "Senden", "SendeUmfrageantwortCommand")));

		return dialog;
	}

	/// <summary>
	/// Builds an empty, centred dialog frame of the given width. Its visibility is bound to the
	/// property named by sichtbar, and callers set Child.
	/// </summary>
	Border Dialog(double breite, string sichtbar) => new Border
	{
		Width = breite,
		Margin = new Thickness(0, 20),
		Padding = new Thickness(20),
		CornerRadius = new CornerRadius(14),
		BorderThickness = new Thickness(1),
		HorizontalAlignment = HorizontalAlignment.Center,
		VerticalAlignment = VerticalAlignment.Center,
		Background = Pinsel("PsBrushSurfaceDicht"),
		BorderBrush = Pinsel("PsBrushBorder"),
		[!Visual.IsVisibleProperty] = new Binding(sichtbar),
	};

	/// <summary>
	/// Both status badges bind the same Standtext and differ only in brushes and visibility path.
	/// InitializeComponent passes "Auswertung.Aktiv" and its negation, so one badge shows when
	/// Auswertung exists. FallbackValue false hides both when the path cannot be resolved, for
	/// example when Auswertung is null.
	/// </summary>
	Border Marke(string rand, string schrift, string sichtbar)
	{
		var text = Beschriftung("PsFont", 11, schrift);
		text[!TextBlock.TextProperty] = new Binding("Auswertung.Standtext");
		return new Border
		{
			CornerRadius = new CornerRadius(4),
			Padding = new Thickness(8, 1),
			Margin = new Thickness(0, 0, 8, 0),
			BorderThickness = new Thickness(1),
			BorderBrush = Pinsel(rand),
			VerticalAlignment = VerticalAlignment.Center,
			[!Visual.IsVisibleProperty] = new Binding(sichtbar) { FallbackValue = false },
			Child = text,
		};
	}

	TextBlock Dialogtitel(string? text)
	{
		var titel = Beschriftung("PsFontDisplay", 17, "PsBrushTextPrimary");
		titel.FontWeight = FontWeight.SemiBold;
		// A null text keeps Text unset so a caller can bind it afterwards.
		if (text != null)
			titel.Text = text;
		return titel;
	}

	TextBlock Feldtitel(string text)
	{
		var titel = Beschriftung("PsFont", 12, "PsBrushTextMuted");
		titel.Margin = new Thickness(0, 10, 0, 4);
		titel.Text = text;
		return titel;
	}

	TextBlock Beschriftung(string schrift, double groesse, string pinsel) => new TextBlock
	{
		FontFamily = Schrift(schrift),
		FontSize = groesse,
		Foreground = Pinsel(pinsel),
	};

	/// <summary>
	/// MaxLength stops input beyond laenge characters, and the TwoWay binding writes each edit back
	/// to the property at pfad.
	/// </summary>
	TextBox Eingabe(int laenge, string pfad) => new TextBox
	{
		Theme = Vorlage("PsTextBox"),
		Padding = new Thickness(10, 8),
		MaxLength = laenge,
		[!TextBox.TextProperty] = new Binding(pfad) { Mode = BindingMode.TwoWay },
	};

	/// <summary>
	/// AcceptsReturn lets Enter insert a newline, and wrapping with an automatic vertical scrollbar
	/// keeps text inside a fixed height. Top content alignment makes the text start at the top of a
	/// tall box instead of its middle.
	/// </summary>
	static void Mehrzeilig(TextBox feld)
	{
		feld.AcceptsReturn = true;
		feld.TextWrapping = TextWrapping.Wrap;
		ScrollViewer.SetVerticalScrollBarVisibility(feld, ScrollBarVisibility.Auto);
		feld.VerticalContentAlignment = VerticalAlignment.Top;
	}

	/// <summary>
	/// The command is bound by name, so a button does nothing until the DataContext exposes that
	/// command.
	/// </summary>
	Button Knopf(string vorlage, Thickness innen, string inhalt, string befehl) => new Button
	{
		Theme = Vorlage(vorlage),
		Padding = innen,
		Content = inhalt,
		[!Button.CommandProperty] = new Binding(befehl),
	};

	Button Abbrechen(string befehl)
	{
		var knopf = Knopf("Adminknopf", new Thickness(16, 8), "Abbrechen", befehl);
		knopf.Margin = new Thickness(0, 0, 8, 0);
		return knopf;
	}

	/// <summary>
	/// The buttons are added in the order given and the row is right-aligned.
	/// </summary>
	static StackPanel Fusszeile(params Control[] knoepfe)
	{
		var zeile = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			HorizontalAlignment = HorizontalAlignment.Right,
			Margin = new Thickness(0, 14, 0, 0),
		};
		zeile.Children.AddRange(knoepfe);
		return zeile;
	}

	/// <summary>
	/// The lookup starts at this control and walks up the tree. The null-forgiving cast assumes the
	/// key exists in the merged styles or an ancestor.
	/// </summary>
	ControlTheme Vorlage(string schluessel) => (ControlTheme)this.FindResource(schluessel)!;

	IBrush Pinsel(string schluessel) => (IBrush)this.FindResource(schluessel)!;

	FontFamily Schrift(string schluessel) => (FontFamily)this.FindResource(schluessel)!;
}
