using Avalonia.Data.Core;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>Die Eigenschaftsangaben, die die kompilierten Vorlagen dieses Bereichs für ihre Bindungen rufen.</summary>
internal static class XamlIlHelpers
{
    public static IPropertyInfo svh() => new ClrPropertyInfo("Erklaerung", haken => ((RechtHaken)haken).Erklaerung, null, typeof(string));

    public static IPropertyInfo svk() => new ClrPropertyInfo("Aenderbar", haken => ((RechtHaken)haken).Aenderbar, null, typeof(bool));

    public static IPropertyInfo svn() => new ClrPropertyInfo("Gesetzt", haken => ((RechtHaken)haken).Gesetzt, (haken, wert) => ((RechtHaken)haken).Gesetzt = (bool)wert!, typeof(bool));

    public static IPropertyInfo svp() => new ClrPropertyInfo("Sichtbar", haken => ((RechtHaken)haken).Sichtbar, null, typeof(bool));

    public static IPropertyInfo svr() => new ClrPropertyInfo("Name", haken => ((RechtHaken)haken).Name, null, typeof(string));
}
