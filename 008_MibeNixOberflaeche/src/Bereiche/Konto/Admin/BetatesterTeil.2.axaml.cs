/*
 * Builds the beta tester control's layout on construction and defines a data template that turns
 * Betatesterkarte items into views through BaueBetatesterkarte.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Templates;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class BetatesterTeil : UserControl
    {
        public BetatesterTeil()
        {
            this.InitializeComponent();
        }

        private static DataTemplate ErstelleBetatesterVorlage()
        {
            // DataType limits the template to Betatesterkarte items; Content holds a factory
            // delegate rather than a built view.
            return new DataTemplate
            {
                DataType = typeof(Betatesterkarte),
                Content = new Func<IServiceProvider?, object?>(BaueBetatesterkarte)
            };
        }
    }
}
