/*
 * Builds the admin panel window and hosts its user, role and activity tabs. Escape closes the
 * window. InitialisierenMitModellen must be called after construction: it stores the four view
 * models, makes the panel model the window's DataContext, gives each tab its own model and starts
 * loading users. PostenVorlage builds each entry button in code, and that button takes its command
 * from the window's DataContext rather than from its own item. Every style value is looked up in
 * the application's resources through Ressource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Dienste;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Haupt-Adminpanel als eigenständiges Fenster. Wird sichtbar, wenn der eingeloggte
/// Nutzer Mitglied der Rollengruppe „Admin" ist. ESC schließt das Fenster — analog
/// zu den übrigen Konto-Fenstern.
/// </summary>
public partial class AdminpanelFenster : Window
{
    /// <summary>
    /// These stay null until InitialisierenMitModellen runs, and Bind does nothing while any of
    /// them is still null.
    /// </summary>
    private AdminpanelViewModel? _ansichtsmodell;
    private NutzerViewModel? _nutzerModell;
    private RollenViewModel? _rollenModell;
    private ProtokollViewModel? _protokollModell;

    /// <summary>
    /// Vorlage für einen Posten: Knopf mit Titel, Statusmarken und Untertitel.
    /// </summary>
    internal static FuncDataTemplate<object> PostenVorlage { get; } = new((_, _) => ErstellePostenKnopf());

    public AdminpanelFenster()
    {
        // DataContext nach Construction zuweisen, da DI den ViewModel injiziert.
        InitializeComponent();

        KeyDown += (_, e) =>
        {
            if (e.Key == Avalonia.Input.Key.Escape)
            {
                // Marking the key as handled stops Escape from being routed further once the
                // window closes.
                e.Handled = true;
                Close();
            }
        };
    }

    /// <summary>
    /// Neue View-Dienstmethode-zu-Aufruf für Initialisierung. Wird von der AdminpanelView
    /// aufgerufen, die ViewModels aus dem DI-Container abruft und injiziert.
    /// </summary>
    internal void InitialisierenMitModellen(
        AdminpanelViewModel ansichtsmodell,
        NutzerViewModel nutzerModell,
        RollenViewModel rollenModell,
        ProtokollViewModel protokollModell)
    {
        // The fields must be set before Bind is called, because Bind reads them and returns early
        // while any of them is null.
        _ansichtsmodell = ansichtsmodell;
        _nutzerModell = nutzerModell;
        _rollenModell = rollenModell;
        _protokollModell = protokollModell;
        DataContext = ansichtsmodell;
        Bind();
        // Beim Öffnen Verwaltungsdaten laden, damit Nutzer- und Rollenlisten sofort
        // gefüllt sind — sonst steht der Bereich bis zur ersten manuellen Aktualisierung leer.
        _ = _nutzerModell.LadenAsync();
    }

    private void Bind()
    {
        if (_ansichtsmodell is null || _nutzerModell is null || _rollenModell is null || _protokollModell is null) return;

        // Each tab replaces the DataContext it would inherit from the window (the
        // AdminpanelViewModel) with its own model.
        AdminNutzerTabSteuerung.DataContext = _nutzerModell;
        RollenTabSteuerung.DataContext = _rollenModell;
        AktivitaetenTabSteuerung.DataContext = _protokollModell;
    }

    private static Control ErstellePostenKnopf()
    {
        var knopf = new Button { Theme = Ressource<ControlTheme>("Postenknopf") };
        // The button's own DataContext is the entry itself, so the command is found on the nearest
        // ancestor Window's DataContext. The entry's Schluessel becomes the parameter, which tells
        // the command which entry was chosen.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.PostenWaehlenBefehl")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        knopf.Bind(Button.CommandParameterProperty, new Binding("Schluessel"));

        // In row 0 the title wraps in the star column and the badges sit in the Auto column. In
        // row 1 the subtitle spans both columns.
        var raster = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };

        var titel = new TextBlock
        {
            FontFamily = Ressource<FontFamily>("PsFont") ?? FontFamily.Default,
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Foreground = Ressource<IBrush>("PsBrushTextPrimary"),
            TextWrapping = TextWrapping.Wrap
        };
        Grid.SetColumn(titel, 0);
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
        raster.Children.Add(titel);

        // A plain Panel puts all three badges on top of one another. If several flags are true at
        // once, the one added later is drawn above the earlier ones.
        var marken = new Panel
        {
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(marken, 1);
        marken.Children.Add(ErstelleMarke("PsBrushDangerZart", "PsBrushDanger", "HatFehler"));
        marken.Children.Add(ErstelleMarke("PsBrushPauseZart", "PsBrushPause", "IstPausiert"));
        marken.Children.Add(ErstelleMarke("PsBrushInputBg", "PsBrushTextQuiet", "IstInaktiv"));
        raster.Children.Add(marken);

        var untertitel = new TextBlock
        {
            FontFamily = Ressource<FontFamily>("PsFont") ?? FontFamily.Default,
            FontSize = 12.5,
            Foreground = Ressource<IBrush>("PsBrushTextQuiet"),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetRow(untertitel, 1);
        Grid.SetColumnSpan(untertitel, 2);
        untertitel.Bind(TextBlock.TextProperty, new Binding("Untertitel"));
        raster.Children.Add(untertitel);

        knopf.Content = raster;
        return knopf;
    }

    /// <summary>
    /// hintergrund and vordergrund are resource keys. sichtbarkeit is the name of a bool property
    /// on the entry that shows or hides the badge.
    /// </summary>
    private static Border ErstelleMarke(string hintergrund, string vordergrund, string sichtbarkeit)
    {
        var marke = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(7, 1, 7, 1),
            MinWidth = 20,
            Background = Ressource<IBrush>(hintergrund),
            Child = new TextBlock
            {
                FontFamily = Ressource<FontFamily>("PsFont") ?? FontFamily.Default,
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Center,
                Foreground = Ressource<IBrush>(vordergrund),
                Text = "!"
            }
        };
        marke.Bind(IsVisibleProperty, new Binding(sichtbarkeit));
        return marke;
    }

    /// <summary>
    /// Returns null when there is no running Application, when the key is not found, or when the
    /// value is not a T. Font lookups then fall back to FontFamily.Default, while brushes and the
    /// theme are simply left null.
    /// </summary>
    private static T? Ressource<T>(string schluessel) where T : class =>
        Application.Current is { } anwendung && anwendung.TryFindResource(schluessel, out var wert) ? wert as T : null;
}
