using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Lädt AdminStile.axaml für die Teile, die ihre Oberfläche im Code bauen.</summary>
internal static class AdminStile
{
    private static readonly Uri Basis = new("avares://MibeNix.Oberflaeche/");

    public static IResourceProvider Laden() =>
        new ResourceInclude(Basis) { Source = new Uri("/Bereiche/Konto/Admin/AdminStile.axaml", UriKind.Relative) };
}
