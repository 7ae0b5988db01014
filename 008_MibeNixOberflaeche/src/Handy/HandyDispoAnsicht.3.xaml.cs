/*
 * Phone dispatch screen that always hosts an order sub-view and hosts a driven-tours sub-view only
 * when the core API also implements ICoreApiMitTour. Without tour support, both tour areas are
 * hidden and the tour field stays null. Loading, the post-login ramp hand-off and clearing are
 * forwarded to whichever sub-views exist, order view first. Static templates build rows showing a
 * freight image beside text, or a single text block whose content comes through a converter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Gemeinsam;
using MibeNix.Contracts.Handy;
using MibeNix.Gemeinsam;
using MibeNix.Oberflaeche.Bausteine;
using System;
using System.Threading.Tasks;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyDispoAnsicht : UserControl
{
    /// <summary>
    /// The template ignores its arguments and builds a row whose image and text both bind to the
    /// item's Name.
    /// </summary>
    private static readonly IDataTemplate FrachtwahlVorlage =
        new FuncDataTemplate<Frachtwahl>((_, _) => FrachtZeile("Name"));

    private static readonly IDataTemplate RueckfrachtladungVorlage =
        new FuncDataTemplate<Rueckfrachtladung>((_, _) => FrachtZeile("Name"));

    /// <summary>
    /// Both city templates use the same converter, so listed items and the selected value render
    /// identically.
    /// </summary>
    private static readonly IDataTemplate StadtwahlVorlage = TextVorlage(Anzeige.Stadtwahl);

    private static readonly IDataTemplate StadtwahlAuswahlVorlage = TextVorlage(Anzeige.Stadtwahl);

    private static readonly IDataTemplate WortVorlage = TextVorlage(Anzeige.Wort);

    private static readonly IDataTemplate WortAuswahlVorlage = TextVorlage(Anzeige.Wort);

    private readonly Logbuch? _logbuch;
    private HandyAuftragsAnsicht? _auftragsAnsicht;
    private HandyGefahreneTourenAnsicht? _toureneAnsicht;

    public EventHandler? AblieferungBestaetigt;

    /// <summary>
    /// Delegates with null freight-strip factory and null acceptance desk, which are passed on
    /// unchanged to the order view.
    /// </summary>
    public HandyDispoAnsicht(
        ICoreApi coreApi,
        ICoreSession session,
        Logbuch logbuch) : this(coreApi, session, null, null, logbuch)
    {
    }

    public HandyDispoAnsicht(
        ICoreApi coreApi,
        ICoreSession session,
        FrachtStreifenFabrikBlock? fabrikBlock,
        FrachtAnnahmeKasse? annahmeKasse,
        Logbuch logbuch)
    {
        _logbuch = logbuch;
        InitializeComponent();

        _auftragsAnsicht = new HandyAuftragsAnsicht(coreApi, session, fabrikBlock, annahmeKasse, _logbuch);
        AuftragsBereich.Content = _auftragsAnsicht;

        // Without tour support, _toureneAnsicht stays null, so LadeAsync,
        // LaderampenNachLoginSetzen and Leeren skip it.
        if (coreApi is ICoreApiMitTour tourApi)
        {
            _toureneAnsicht = new HandyGefahreneTourenAnsicht(tourApi);
            GefahreneToureAnsichtHost.Content = _toureneAnsicht;
        }
        else
        {
            GeheimeToureBereich.IsVisible = false;
            GefahreneToureAnsichtHost.IsVisible = false;
        }
    }

    private static Control FrachtZeile(string pfad)
    {
        var bild = new FrachtBild
        {
            Width = 32,
            Height = 24,
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        // The image's Fracht property receives the same bound value that the text shows.
        bild.Bind(FrachtBild.FrachtProperty, new Binding(pfad));

        var text = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        text.Bind(TextBlock.TextProperty, new Binding(pfad));

        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { bild, text }
        };
    }

    private static IDataTemplate TextVorlage(IValueConverter umwandler)
    {
        return new FuncDataTemplate<object>((_, _) =>
        {
            var text = new TextBlock();
            // A binding with no path targets the whole data context, so the converter receives the
            // item itself.
            text.Bind(TextBlock.TextProperty, new Binding { Converter = umwandler });
            return text;
        });
    }

    /// <summary>
    /// Loads run one after another: the tour load starts only after the order load completes, and
    /// is skipped if the order load throws.
    /// </summary>
    public async Task LadeAsync()
    {
        if (_auftragsAnsicht is not null)
        {
            await _auftragsAnsicht.LadeAsync();
        }

        if (_toureneAnsicht is not null)
        {
            await _toureneAnsicht.LadeAsync();
        }
    }

    /// <summary>
    /// Both sub-views receive the same login result; a missing sub-view is logged as a warning
    /// instead of failing.
    /// </summary>
    public void LaderampenNachLoginSetzen(HandyLoginErgebnis ablieferungsListe)
    {
        _logbuch?.Info("DispoAnsicht: LaderampenNachLoginSetzen aufgerufen.");

        if (_auftragsAnsicht is null)
        {
            _logbuch?.Warn("DispoAnsicht: AufträgeAnsicht ist null, wird übersprungen.");
        }
        else
        {
            _auftragsAnsicht.LaderampenNachLoginSetzen(ablieferungsListe);
        }

        if (_toureneAnsicht is null)
        {
            _logbuch?.Warn("DispoAnsicht: ToureneAnsicht ist null, wird übersprungen.");
        }
        else
        {
            _toureneAnsicht.LaderampenNachLoginSetzen(ablieferungsListe);
        }
    }

    public void Leeren()
    {
        _auftragsAnsicht?.Leeren();
        _toureneAnsicht?.Leeren();
    }

    /// <summary>
    /// Search acts on the order view only; the tour view is not affected.
    /// </summary>
    private void OnSucheClick(object? sender, RoutedEventArgs e)
    {
        _auftragsAnsicht?.SucheStarten();
    }
}
