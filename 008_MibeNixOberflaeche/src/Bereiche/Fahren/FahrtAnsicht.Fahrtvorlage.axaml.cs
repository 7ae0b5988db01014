/*
 * Supplies a data template that renders FahrtViewModel instances through ErstelleFahrtInhalt.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Threading;
using MibeNix.Fahrt;
using CP = MibeNix.Uebersetzung;

namespace MibeNix.Oberflaeche.Bereiche.Fahren
{
    public partial class FahrtAnsicht : UserControl
    {
        /// <summary>
        /// Valid only once DataContext holds a FahrtViewModel; any other type makes the cast throw.
        /// </summary>
        private FahrtViewModel VM => (FahrtViewModel)DataContext!;

        private DataTemplate ErstelleFahrtVorlage()
        {
            return new DataTemplate
            {
                DataType = typeof(FahrtViewModel),
                Content = (Func<IServiceProvider, object>)ErstelleFahrtInhalt
            };
        }
    }
}
