/*
 * Builds in code a label bound to Bezeichnung, two 900 by 300 canvases, and a connection line
 * whose end point and style classes come from its bound item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PartnerschaftAnsicht : UserControl
{
    private static Control BaueBeschriftung()
    {
        var beschriftung = new TextBlock();
        beschriftung.Bind(TextBlock.TextProperty, new Binding("Bezeichnung"));
        return beschriftung;
    }

    private static Control BaueZeichenflaeche()
    {
        return new Canvas { Width = 900, Height = 300 };
    }

    private static Control BaueVerbindungslinie()
    {
        var linie = new Line();
        linie.Bind(StyledElement.ThemeProperty, linie.GetResourceObservable("Verbindung"));
        // 450,150 is the centre of the 900 by 300 canvases built here, so the line starts
        // mid-canvas.
        linie.StartPoint = new Point(450, 150);
        // A binding without a path hands the whole data context to the converter, which yields the
        // end point.
        linie.Bind(Line.EndPointProperty, new Binding { Converter = Partnerschaftswandler.Knotenpunkt });
        // A class is set only while Art equals its name, so Art "Halb" sets Halb and clears Karte
        // and Anfrage.
        linie.BindClass("Karte", ArtBindung("Karte"), null);
        linie.BindClass("Halb", ArtBindung("Halb"), null);
        linie.BindClass("Anfrage", ArtBindung("Anfrage"), null);
        return linie;
    }

    private static Control BaueVerbindungsflaeche()
    {
        return new Canvas { Width = 900, Height = 300 };
    }

    private static Binding ArtBindung(string art)
    {
        // ObjectConverters.Equal compares Art with the parameter and gives the bool that BindClass
        // needs.
        return new Binding("Art")
        {
            Converter = ObjectConverters.Equal,
            ConverterParameter = art
        };
    }
}
