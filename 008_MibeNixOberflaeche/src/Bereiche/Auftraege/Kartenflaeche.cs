using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using MibeNix.Services;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

/// <summary>
/// Die Zeichenfläche der Spielkarte: Kacheln je Schicht, Städte, Symbole, Häuser, Anhänger, Fahrer und
/// die Strecke. Lässt sich ziehen und zoomen und folgt auf Wunsch einem Fahrer.
/// </summary>
public sealed class Kartenflaeche : Control
{
    private const double Kachel = 256;
    private static readonly HttpClient Netz = new();

    private readonly Dictionary<string, Bitmap?> _kacheln = new(StringComparer.Ordinal);
    private string _wurzel = "";
    private int _maxZoom;
    private Kartengrenzen? _grenzen;
    private IReadOnlyList<Kartenschicht> _schichten = [];
    private List<Kartenort> _staedte = [];
    private List<Kartensymbol> _symbole = [];
    private List<Kartenhaus> _haeuser = [];
    private List<Kartenkasten> _kaesten = [];
    private List<Kartenfahrer> _fahrer = [];
    private (Kartenhalt Von, Kartenhalt Nach)? _strecke;
    private double _zoom;
    private Point _mitte;
    private Point? _griff;

    public Kartenflaeche() => ClipToBounds = true;

    /// <summary>Der Fahrer, dem die Karte folgt.</summary>
    public int? Verfolgt { get; private set; }

    public event Action? VerfolgtGeaendert;

    public void Starte(string wurzel, int maxZoom, Kartengrenzen grenzen, IReadOnlyList<Kartenschicht>? schichten)
    {
        _kacheln.Clear();
        _wurzel = wurzel.TrimEnd('/');
        _maxZoom = maxZoom;
        _grenzen = grenzen;
        _schichten = schichten ?? [];
        ZeigeGanzeKarte();
    }

    public void SetzeStaedte(IEnumerable<Kartenort> staedte) { _staedte = staedte.ToList(); InvalidateVisual(); }

    public void SetzeSymbole(string wurzel, IEnumerable<Kartensymbol> symbole) { _symbole = symbole.ToList(); InvalidateVisual(); }

    public void SetzeHaeuser(IEnumerable<Kartenhaus> haeuser) { _haeuser = haeuser.ToList(); InvalidateVisual(); }

    public void SetzeAnhaenger(IEnumerable<Kartenkasten> kaesten) { _kaesten = kaesten.ToList(); InvalidateVisual(); }

    public void SetzeFahrer(IEnumerable<Kartenfahrer> fahrer)
    {
        _fahrer = fahrer.ToList();
        if (_fahrer.FirstOrDefault(f => f.Id == Verfolgt) is { } gefolgt)
            _mitte = Welt(gefolgt.X, gefolgt.Z);
        InvalidateVisual();
    }

    public void Verfolge(int? id)
    {
        Verfolgt = id;
        if (_fahrer.FirstOrDefault(f => f.Id == id) is { } gefolgt)
            _mitte = Welt(gefolgt.X, gefolgt.Z);
        VerfolgtGeaendert?.Invoke();
        InvalidateVisual();
    }

    /// <summary>Zoomt um ganze Stufen um einen Punkt der Fläche; der Punkt bleibt unter dem Zeiger.</summary>
    public void ZoomeUm(int stufen, Point um)
    {
        if (_grenzen is null) return;
        var vorher = Zurueck(um);
        _zoom = Math.Clamp(Math.Round(_zoom) + stufen, _grenzen.MinZoom, _maxZoom);
        var nachher = Zurueck(um);
        _mitte += vorher - nachher;
        InvalidateVisual();
    }

    public void Leere()
    {
        _kacheln.Clear();
        _grenzen = null;
        _schichten = [];
        _staedte = [];
        _symbole = [];
        _haeuser = [];
        _kaesten = [];
        _fahrer = [];
        _strecke = null;
        InvalidateVisual();
    }

    public void LeereStrecke() { _strecke = null; InvalidateVisual(); }

    public void ZeigeGanzeKarte()
    {
        if (_grenzen is not { } g) return;
        Passe(Welt(g.X1, g.Y1), Welt(g.X2, g.Y2));
    }

    public void ZeigeStrecke(Kartenhalt von, Kartenhalt nach)
    {
        _strecke = (von, nach);
        Passe(Welt(von.X, von.Z), Welt(nach.X, nach.Z));
    }

    /// <summary>Mitte und Zoom so, dass beide Punkte (in Weltpixeln der höchsten Stufe) mit Rand zu sehen sind.</summary>
    private void Passe(Point a, Point b)
    {
        _mitte = new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        var breite = Math.Max(Math.Abs(a.X - b.X), 1) * 1.2;
        var hoehe = Math.Max(Math.Abs(a.Y - b.Y), 1) * 1.2;
        var flaeche = Bounds.Size is { Width: > 0, Height: > 0 } s ? s : new Size(800, 600);
        var faktor = Math.Min(flaeche.Width / breite, flaeche.Height / hoehe);
        _zoom = Math.Clamp(Math.Floor(_maxZoom + Math.Log2(faktor)), _grenzen?.MinZoom ?? 0, _maxZoom);
        InvalidateVisual();
    }

    private double Spanne => _grenzen is { } g ? Math.Max(Math.Max(g.X2 - g.X1, g.Y2 - g.Y1), 1) : 1;

    /// <summary>Spielkoordinaten in Weltpixel der höchsten Zoomstufe.</summary>
    private Point Welt(double x, double z)
    {
        var g = _grenzen;
        var seite = Kachel * Math.Pow(2, _maxZoom);
        return g is null ? default : new Point((x - g.X1) / Spanne * seite, (z - g.Y1) / Spanne * seite);
    }

    private double Faktor => Math.Pow(2, _zoom - _maxZoom);

    private Point Schirm(Point welt) =>
        new((welt.X - _mitte.X) * Faktor + Bounds.Width / 2, (welt.Y - _mitte.Y) * Faktor + Bounds.Height / 2);

    private Point Zurueck(Point schirm) =>
        new((schirm.X - Bounds.Width / 2) / Faktor + _mitte.X, (schirm.Y - Bounds.Height / 2) / Faktor + _mitte.Y);

    public override void Render(DrawingContext malen)
    {
        malen.FillRectangle(Brushes.Transparent, new Rect(Bounds.Size));
        if (_grenzen is null) return;

        MaleKacheln(malen);

        var schrift = new Typeface(FontFamily.Default);
        var hell = Pinsel("PsBrushTextMuted", Brushes.LightGray);
        foreach (var stadt in _staedte)
        {
            var p = Schirm(Welt(stadt.X, stadt.Z));
            var text = new FormattedText(stadt.Name, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, schrift, 11, hell);
            malen.DrawText(text, new Point(p.X - text.Width / 2, p.Y - text.Height / 2));
        }

        var symbolfarbe = Pinsel("PsBrushTextQuiet", Brushes.Gray);
        foreach (var symbol in _symbole)
            malen.DrawEllipse(symbolfarbe, null, Schirm(Welt(symbol.X, symbol.Z)), 2.5, 2.5);

        var hausfarbe = Pinsel("PsBrushAccent", Brushes.Teal);
        foreach (var haus in _haeuser)
        {
            var p = Schirm(Welt(haus.X, haus.Z));
            malen.DrawRectangle(haus.NurPartner ? symbolfarbe : hausfarbe, null, new Rect(p.X - 5, p.Y - 5, 10, 10));
        }

        if (_strecke is { } strecke)
        {
            var von = Schirm(Welt(strecke.Von.X, strecke.Von.Z));
            var nach = Schirm(Welt(strecke.Nach.X, strecke.Nach.Z));
            malen.DrawLine(new Pen(Pinsel("PsBrushAccentBright", Brushes.Cyan), 3), von, nach);
            malen.DrawEllipse(null, new Pen(hell, 2), von, 5, 5);
            malen.DrawEllipse(hausfarbe, null, nach, 5, 5);
        }

        var kastenfarbe = Pinsel("PsBrushPause", Brushes.Orange);
        foreach (var kasten in _kaesten)
        {
            var p = Schirm(Welt(kasten.X, kasten.Z));
            malen.DrawRectangle(null, new Pen(kastenfarbe, 1.5), new Rect(p.X - 4, p.Y - 4, 8, 8));
        }

        var faehrt = Pinsel("PsBrushFahrt", Brushes.LimeGreen);
        foreach (var fahrer in _fahrer)
        {
            var p = Schirm(Welt(fahrer.X, fahrer.Z));
            var farbe = fahrer.Faehrt ? faehrt : fahrer.Zuletzt ? symbolfarbe : kastenfarbe;
            malen.DrawEllipse(farbe, fahrer.Id == Verfolgt ? new Pen(Brushes.White, 2) : null, p, 6, 6);
            var name = new FormattedText(fahrer.Name, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, schrift, 12, Pinsel("PsBrushTextPrimary", Brushes.White));
            malen.DrawText(name, new Point(p.X + 9, p.Y - name.Height / 2));
        }
    }

    /// <summary>Die Kacheln der ganzen Zoomstufe unter der Fläche, je Schicht; fehlende werden nachgeladen.</summary>
    private void MaleKacheln(DrawingContext malen)
    {
        var stufe = (int)Math.Round(_zoom);
        var groesse = Kachel * Math.Pow(2, _zoom - stufe);
        var anzahl = 1 << stufe;
        var links = Zurueck(default);
        var rechts = Zurueck(new Point(Bounds.Width, Bounds.Height));
        var kachelWelt = Kachel * Math.Pow(2, _maxZoom - stufe);
        int x0 = Math.Max(0, (int)Math.Floor(links.X / kachelWelt)), x1 = Math.Min(anzahl - 1, (int)Math.Floor(rechts.X / kachelWelt));
        int y0 = Math.Max(0, (int)Math.Floor(links.Y / kachelWelt)), y1 = Math.Min(anzahl - 1, (int)Math.Floor(rechts.Y / kachelWelt));

        foreach (var schicht in _schichten)
        {
            for (var x = x0; x <= x1; x++)
            for (var y = y0; y <= y1; y++)
            {
                if (schicht.Rahmen is { Length: 4 } r && !Beruehrt(r, x * kachelWelt, y * kachelWelt, kachelWelt))
                    continue;
                var bild = Hole($"{_wurzel}/{schicht.Pfad}/{stufe}/{x}/{y}.png");
                if (bild is not null)
                    malen.DrawImage(bild, new Rect(Schirm(new Point(x * kachelWelt, y * kachelWelt)), new Size(groesse, groesse)));
            }
        }
    }

    /// <summary>Ob der Rahmen einer Schicht (Spielkoordinaten) die Kachel (Weltpixel) berührt.</summary>
    private bool Beruehrt(float[] rahmen, double x, double y, double kante)
    {
        var a = Welt(rahmen[0], rahmen[1]);
        var b = Welt(rahmen[2], rahmen[3]);
        return x + kante >= Math.Min(a.X, b.X) && x <= Math.Max(a.X, b.X) && y + kante >= Math.Min(a.Y, b.Y) && y <= Math.Max(a.Y, b.Y);
    }

    private Bitmap? Hole(string adresse)
    {
        if (_kacheln.TryGetValue(adresse, out var bild)) return bild;
        _kacheln[adresse] = null;
        _ = LadeAsync(adresse);
        return null;
    }

    private async Task LadeAsync(string adresse)
    {
        try
        {
            var daten = await Netz.GetByteArrayAsync(adresse);
            var bild = new Bitmap(new System.IO.MemoryStream(daten));
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (!_kacheln.ContainsKey(adresse)) return;
                _kacheln[adresse] = bild;
                InvalidateVisual();
            });
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ArgumentException or InvalidOperationException)
        {
            // Eine fehlende Kachel bleibt leer.
        }
    }

    private IBrush Pinsel(string schluessel, IBrush sonst) =>
        this.TryFindResource(schluessel, out var wert) && wert is IBrush pinsel ? pinsel : sonst;

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        var punkt = e.GetPosition(this);
        var getroffen = _fahrer.FirstOrDefault(f =>
        {
            var p = Schirm(Welt(f.X, f.Z));
            return Math.Abs(p.X - punkt.X) <= 9 && Math.Abs(p.Y - punkt.Y) <= 9;
        });
        if (getroffen is not null)
        {
            Verfolge(getroffen.Id);
            return;
        }
        _griff = punkt;
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (_griff is not { } griff) return;
        var punkt = e.GetPosition(this);
        _mitte -= (punkt - griff) / Faktor;
        _griff = punkt;
        InvalidateVisual();
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        _griff = null;
    }

    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);
        ZoomeUm(Math.Sign(e.Delta.Y), e.GetPosition(this));
        e.Handled = true;
    }
}
