using System;
using System.Windows.Input;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml.MarkupExtensions;
using MibeNix.Contracts.Companies;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>Die Eigenschaftsangaben, die die kompilierten Vorlagen dieses Bereichs für ihre Bindungen rufen.</summary>
internal class XamlIlHelpers
{
    public static IPropertyInfo svh() => new ClrPropertyInfo("Erklaerung", haken => ((RechtHaken)haken).Erklaerung, null, typeof(string));

    public static IPropertyInfo svk() => new ClrPropertyInfo("Aenderbar", haken => ((RechtHaken)haken).Aenderbar, null, typeof(bool));

    public static IPropertyInfo svn() => new ClrPropertyInfo("Gesetzt", haken => ((RechtHaken)haken).Gesetzt, (haken, wert) => ((RechtHaken)haken).Gesetzt = (bool)wert!, typeof(bool));

    public static IPropertyInfo svp() => new ClrPropertyInfo("Sichtbar", haken => ((RechtHaken)haken).Sichtbar, null, typeof(bool));

    public static IPropertyInfo svr() => new ClrPropertyInfo("Name", haken => ((RechtHaken)haken).Name, null, typeof(string));

    public static IPropertyInfo sao() => new ClrPropertyInfo("LogoUrl", karte => ((PartneranfragekarteViewModel)karte).LogoUrl, null, typeof(string));

    public static IPropertyInfo saq() => new ClrPropertyInfo("Tag", karte => ((PartneranfragekarteViewModel)karte).Tag, null, typeof(string));

    public static IPropertyInfo sas() => new ClrPropertyInfo("Name", karte => ((PartneranfragekarteViewModel)karte).Name, null, typeof(string));

    public static IPropertyInfo sau() => new ClrPropertyInfo("Mitglieder", karte => ((PartneranfragekarteViewModel)karte).Mitglieder, null, typeof(int));

    public static IPropertyInfo saw() => new ClrPropertyInfo("Anfrage", karte => ((PartneranfragekarteViewModel)karte).Anfrage, null, typeof(Partneranfrage));

    public static IPropertyInfo saz() => new ClrPropertyInfo("Gestellt", anfrage => ((Partneranfrage)anfrage).Gestellt, null, typeof(DateTime));

    public static IPropertyInfo sdt() => new ClrPropertyInfo("EigenesLogo", seite => ((PartnerschaftViewModel)seite).EigenesLogo, null, typeof(string));

    public static IPropertyInfo sdv() => new ClrPropertyInfo("EigenerTag", seite => ((PartnerschaftViewModel)seite).EigenerTag, null, typeof(string));

    public static IPropertyInfo ses() => new ClrPropertyInfo("Spedition", seite => ((PartnerschaftViewModel)seite).Spedition, null, typeof(string));

    public static IPropertyInfo irf() => new ClrPropertyInfo("StringFormat", bindung => ((CompiledBindingExtension)bindung).StringFormat, (bindung, wert) => ((CompiledBindingExtension)bindung).StringFormat = (string?)wert, typeof(string));

    public static IPropertyInfo sqi() => new ClrPropertyInfo("Aktuell", knopf => ((Rollenknopf)knopf).Aktuell, null, typeof(bool));

    public static IPropertyInfo sqk() => new ClrPropertyInfo("WechsleRolleCommand", seite => ((PersonalViewModel)seite).WechsleRolleCommand, null, typeof(ICommand));

    public static IPropertyInfo smg() => new ClrPropertyInfo("Farbe", knopf => ((Rollenknopf)knopf).Farbe, null, typeof(string));

    public static IPropertyInfo sqm() => new ClrPropertyInfo("Name", knopf => ((Rollenknopf)knopf).Name, null, typeof(string));

    public static IPropertyInfo smm() => new ClrPropertyInfo("Bald", schein => ((Scheinstand)schein).Bald, null, typeof(bool));

    public static IPropertyInfo smo() => new ClrPropertyInfo("Abgelaufen", schein => ((Scheinstand)schein).Abgelaufen, null, typeof(bool));

    public static IPropertyInfo smq() => new ClrPropertyInfo("Text", schein => ((Scheinstand)schein).Text, null, typeof(string));

    public static IPropertyInfo snb() => new ClrPropertyInfo("Ueberschrift", anfrage => ((Rollenwechselanfrage)anfrage).Ueberschrift, null, typeof(string));

    public static IPropertyInfo snd() => new ClrPropertyInfo("Untertitel", anfrage => ((Rollenwechselanfrage)anfrage).Untertitel, null, typeof(string));

    public static IPropertyInfo snf() => new ClrPropertyInfo("LehneAnfrageAbCommand", seite => ((PersonalViewModel)seite).LehneAnfrageAbCommand, null, typeof(ICommand));

    public static IPropertyInfo snh() => new ClrPropertyInfo("NimmAnfrageAnCommand", seite => ((PersonalViewModel)seite).NimmAnfrageAnCommand, null, typeof(ICommand));

    public static IPropertyInfo soy() => new ClrPropertyInfo("Text", filter => ((Rollenfilter)filter).Text, null, typeof(string));

    public static IPropertyInfo jew() => new ClrPropertyInfo("Converter", bindung => ((CompiledBindingExtension)bindung).Converter, (bindung, wert) => ((CompiledBindingExtension)bindung).Converter = (IValueConverter?)wert, typeof(IValueConverter));
}
