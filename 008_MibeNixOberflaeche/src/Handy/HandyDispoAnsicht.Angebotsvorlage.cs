using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Templates;

namespace MibeNix.Oberflaeche.Handy
{
    public partial class HandyDispoAnsicht : UserControl
    {
        private partial class Vorlagen
        {
            /// <summary>
            /// Builds the data template for one freight offer; the service provider argument is
            /// ignored, so every call returns a fresh template.
            /// </summary>
            public static System.Object BaueAngebotsvorlage(System.IServiceProvider _)
            {
                var vorlage = new Avalonia.Markup.Xaml.Templates.DataTemplate();
                vorlage.DataType = typeof(global::MibeNix.Contracts.Dispo.Frachtangebot);
                // Content is a deferred factory, so BaueAngebotskarte runs once per shown offer rather than
                // here.
                vorlage.Content = (Func<IServiceProvider, object>)BaueAngebotskarte;
                return vorlage;
            }
        }
    }
}
