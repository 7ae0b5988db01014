using Avalonia.Data.Core;
using MibeNix.Statistik;

namespace CompiledAvaloniaXaml
{
}

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung
{
    /// <summary>Steht für die Eigenschaftsangaben, die der XAML-Übersetzer den Bauteilen von StatistikAnsicht.Sortierknoepfe.cs erzeugt.</summary>
    internal static class XamlIlHelpers
    {
        public static IPropertyInfo MeinzeileWert() => new ClrPropertyInfo(nameof(Meinzeile.Wert), o => ((Meinzeile)o).Wert, null, typeof(string));

        public static IPropertyInfo MeinzeileName() => new ClrPropertyInfo(nameof(Meinzeile.Name), o => ((Meinzeile)o).Name, null, typeof(string));

        public static IPropertyInfo SortierknopfAn() => new ClrPropertyInfo(nameof(Sortierknopf.An), o => ((Sortierknopf)o).An, null, typeof(bool));

        public static IPropertyInfo SortierknopfName() => new ClrPropertyInfo(nameof(Sortierknopf.Name), o => ((Sortierknopf)o).Name, null, typeof(string));

        public static IPropertyInfo SortiereNachCommand() => new ClrPropertyInfo(nameof(StatistikViewModel.SortiereNachCommand), o => ((StatistikViewModel)o).SortiereNachCommand, null, typeof(CommunityToolkit.Mvvm.Input.IRelayCommand<string>));
    }
}
