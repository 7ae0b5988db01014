/*
 * Registers two styled properties on the FinanzenAnsicht control so they can be set or bound from
 * XAML or code.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Finanzen;
using MibeNix.Oberflaeche;
using MibeNix.Oberflaeche.Dienste;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class FinanzenAnsicht : UserControl
{
    /// <summary>
    /// It is registered without a default value, so it reads null until a provider is set or bound.
    /// </summary>
    public static readonly StyledProperty<IServiceProvider?> DienstanbieterProperty = AvaloniaProperty.Register<FinanzenAnsicht, IServiceProvider?>(nameof(Dienstanbieter));

    /// <summary>
    /// Typed as object, so any value is accepted without a type check; it also starts as null.
    /// </summary>
    public static readonly StyledProperty<object?> LogistikOberflaecheProperty = AvaloniaProperty.Register<FinanzenAnsicht, object?>(nameof(LogistikOberflaeche));
}
