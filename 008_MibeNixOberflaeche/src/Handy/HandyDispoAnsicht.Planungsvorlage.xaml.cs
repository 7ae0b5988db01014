/*
 * Builds one shared Avalonia data template for Planungszeile items when the type is first
 * initialized, delegating each row's content to ErstelleZeile.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Threading;
using MibeNix.Dispo;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyDispoAnsicht : UserControl
{
    public static readonly object Planungsvorlage = Erstelle();

    private static object Erstelle()
    {
        // DataType limits the template to Planungszeile items; the Content factory runs for each
        // row.
        return new DataTemplate
        {
            DataType = typeof(Planungszeile),
            Content = new Func<IServiceProvider, object>(ErstelleZeile)
        };
    }
}
