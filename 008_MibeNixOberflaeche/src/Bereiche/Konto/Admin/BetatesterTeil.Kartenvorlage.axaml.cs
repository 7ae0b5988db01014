/*
 * Builds in code a data template for Betatesterkarte items, so that each use creates a new card
 * control with its own name scope.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.Templates;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;
public partial class BetatesterTeil : UserControl
{
    private DataTemplate ErstelleBetatesterkartenVorlage()
    {
        // The service provider argument is ignored; every call builds a fresh control through
        // BaueTesterkarte.
        return new DataTemplate
        {
            DataType = typeof(Betatesterkarte),
            Content = (Func<IServiceProvider?, object?>)(_ =>
                new TemplateResult<Control>((Control)XamlClosure_18.BaueTesterkarte(null!), new NameScope()))
        };
    }
}
