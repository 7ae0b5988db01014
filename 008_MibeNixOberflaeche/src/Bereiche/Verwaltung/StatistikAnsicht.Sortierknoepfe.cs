using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using CompiledAvaloniaXaml;
using MibeNix.Statistik;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung {
    public partial class StatistikAnsicht : Avalonia.Controls.UserControl
    {
        private partial class XamlClosure_64
        {
            public static object BaueMeinzeile(IServiceProvider provider)
            {
                var kopfzeile = new DockPanel { Margin = new Thickness(0d, 0d, 0d, 6d) };

                var titel = new TextBlock();
                kopfzeile.Children.Add(titel);
                DockPanel.SetDock(titel, Dock.Right);
                titel.Bind(StyledElement.ThemeProperty, titel.GetResourceObservable("StText"));
                titel.Bind(TextBlock.ForegroundProperty, titel.GetResourceObservable("PsBrushTextPrimary"));
                titel.Bind(TextBlock.TextProperty, new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(XamlIlHelpers.MeinzeileWert(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build()).ProvideValue(provider));

                var untertitel = new TextBlock();
                kopfzeile.Children.Add(untertitel);
                untertitel.Bind(StyledElement.ThemeProperty, untertitel.GetResourceObservable("StLeise"));
                untertitel.Bind(TextBlock.TextProperty, new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(XamlIlHelpers.MeinzeileName(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build()).ProvideValue(provider));

                return kopfzeile;
            }

            public static object BaueSortierleiste(IServiceProvider provider)
            {
                var leiste = new StackPanel();
                leiste.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
                return leiste;
            }

            public static object BaueSortierknopf(IServiceProvider provider)
            {
                var knopf = new Button();
                knopf.Bind(StyledElement.ThemeProperty, knopf.GetResourceObservable("StChip"));
                knopf.BindClass("an", new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(XamlIlHelpers.SortierknopfAn(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build()).ProvideValue(provider), null);
                knopf.Bind(ContentControl.ContentProperty, new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(XamlIlHelpers.SortierknopfName(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build()).ProvideValue(provider));
                knopf.Bind(Button.CommandProperty, new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Ancestor(typeof(UserControl), 0)
                    .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                    .TypeCast<StatistikViewModel>()
                    .Property(XamlIlHelpers.SortiereNachCommand(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build()).ProvideValue(provider));
                knopf.Bind(Button.CommandParameterProperty, new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(XamlIlHelpers.SortierknopfName(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build()).ProvideValue(provider));
                return knopf;
            }
        }
    }
}
