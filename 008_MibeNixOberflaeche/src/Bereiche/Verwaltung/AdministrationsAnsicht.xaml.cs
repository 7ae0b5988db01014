/*
 * Avalonia user control that only loads its XAML-defined layout on construction.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Gemeinsam;
using MibeNix.Finanzen;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class FinanzenAnsicht : UserControl
{
    public FinanzenAnsicht()
    {
        // Builds child controls from the paired XAML markup.
        InitializeComponent();
    }
}
