/*
 * Avalonia user control whose constructor only builds its layout from the markup.
 */
namespace MibeNix.Oberflaeche.Bereiche.Spedition;

using Avalonia.Controls;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Metadata;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Gemeinsam;
using MibeNix.Oberflaeche.Bausteine;

public partial class SpeditionsxpAnsicht
   : UserControl
{
    public SpeditionsxpAnsicht()
    {
        // Loads the AXAML layout, so named child controls exist only after this call returns.
        InitializeComponent();
    }
}
