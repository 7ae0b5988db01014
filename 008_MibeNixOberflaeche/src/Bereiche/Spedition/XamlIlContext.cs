using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Spedition
{
    /// <summary>Steht für den Bauzusammenhang, den der XAML-Übersetzer den kompilierten Vorlagen dieses Bereichs mitgibt.</summary>
    internal class XamlIlContext : global::CompiledAvaloniaXaml.XamlIlContext { }

    /// <summary>Setzt den Wert einer Eigenschaft, der aus einer Ressource oder Bindung kommt.</summary>
    internal class XamlDynamicSetters : global::CompiledAvaloniaXaml.XamlDynamicSetters
    {
        public static void SetzeHintergrund(Border ziel, object? wert) => Setze(ziel, Border.BackgroundProperty, wert);

        public static void SetzeBefehlsparameter(Button ziel, object? wert) => Setze(ziel, Button.CommandParameterProperty, wert);

        public static void SetzeInhalt(ContentControl ziel, object? wert) => Setze(ziel, ContentControl.ContentProperty, wert);
    }
}

namespace MibeNix.Oberflaeche.Bereiche.Spedition.CompiledAvaloniaXaml
{
    /// <summary>Die Namen, unter denen die kompilierten Vorlagen die Helfer dieses Bereichs rufen.</summary>
    internal class XamlIlContext : Spedition.XamlIlContext { }

    internal class XamlDynamicSetters : Spedition.XamlDynamicSetters { }

    internal class XamlIlHelpers : Spedition.XamlIlHelpers { }
}
