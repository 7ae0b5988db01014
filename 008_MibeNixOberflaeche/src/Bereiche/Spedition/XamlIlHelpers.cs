using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml.MarkupExtensions;
using MibeNix.Contracts.Companies;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>Die Eigenschaftsangaben, die die kompilierten Vorlagen dieses Bereichs für ihre Bindungen rufen.</summary>
internal class XamlIlHelpers : global::CompiledAvaloniaXaml.XamlIlHelpers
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

    public static IPropertyInfo ssu() => new ClrPropertyInfo("Farbe", karte => ((RollenkarteViewModel)karte).Farbe, null, typeof(string));

    public static IPropertyInfo ssx() => new ClrPropertyInfo("Name", karte => ((RollenkarteViewModel)karte).Name, null, typeof(string));

    public static IPropertyInfo ssz() => new ClrPropertyInfo("IstInhaberrolle", karte => ((RollenkarteViewModel)karte).IstInhaberrolle, null, typeof(bool));

    public static IPropertyInfo stb() => new ClrPropertyInfo("IstStartrolle", karte => ((RollenkarteViewModel)karte).IstStartrolle, null, typeof(bool));

    public static IPropertyInfo std() => new ClrPropertyInfo("Kurzzeile", karte => ((RollenkarteViewModel)karte).Kurzzeile, null, typeof(string));

    public static IPropertyInfo stg() => new ClrPropertyInfo("Mitglieder", karte => ((RollenkarteViewModel)karte).Mitglieder, null, typeof(ObservableCollection<MitgliedkarteViewModel>));

    public static IPropertyInfo sti() => new ClrPropertyInfo("ZeigePfeile", karte => ((RollenkarteViewModel)karte).ZeigePfeile, null, typeof(bool));

    public static IPropertyInfo stl() => new ClrPropertyInfo("KannHoch", karte => ((RollenkarteViewModel)karte).KannHoch, null, typeof(bool));

    public static IPropertyInfo stn() => new ClrPropertyInfo("SchiebeHochCommand", seite => ((PersonalViewModel)seite).SchiebeHochCommand, null, typeof(ICommand));

    public static IPropertyInfo stq() => new ClrPropertyInfo("KannRunter", karte => ((RollenkarteViewModel)karte).KannRunter, null, typeof(bool));

    public static IPropertyInfo sts() => new ClrPropertyInfo("SchiebeRunterCommand", seite => ((PersonalViewModel)seite).SchiebeRunterCommand, null, typeof(ICommand));
}
