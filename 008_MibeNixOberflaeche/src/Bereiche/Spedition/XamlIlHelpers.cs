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
    public static IPropertyInfo RechtHakenErklaerung() => new ClrPropertyInfo("Erklaerung", haken => ((RechtHaken)haken).Erklaerung, null, typeof(string));

    public static IPropertyInfo RechtHakenAenderbar() => new ClrPropertyInfo("Aenderbar", haken => ((RechtHaken)haken).Aenderbar, null, typeof(bool));

    public static IPropertyInfo RechtHakenGesetzt() => new ClrPropertyInfo("Gesetzt", haken => ((RechtHaken)haken).Gesetzt, (haken, wert) => ((RechtHaken)haken).Gesetzt = (bool)wert!, typeof(bool));

    public static IPropertyInfo RechtHakenSichtbar() => new ClrPropertyInfo("Sichtbar", haken => ((RechtHaken)haken).Sichtbar, null, typeof(bool));

    public static IPropertyInfo RechtHakenName() => new ClrPropertyInfo("Name", haken => ((RechtHaken)haken).Name, null, typeof(string));

    public static IPropertyInfo PartneranfragekarteLogoUrl() => new ClrPropertyInfo("LogoUrl", karte => ((PartneranfragekarteViewModel)karte).LogoUrl, null, typeof(string));

    public static IPropertyInfo PartneranfragekarteTag() => new ClrPropertyInfo("Tag", karte => ((PartneranfragekarteViewModel)karte).Tag, null, typeof(string));

    public static IPropertyInfo PartneranfragekarteName() => new ClrPropertyInfo("Name", karte => ((PartneranfragekarteViewModel)karte).Name, null, typeof(string));

    public static IPropertyInfo PartneranfragekarteMitglieder() => new ClrPropertyInfo("Mitglieder", karte => ((PartneranfragekarteViewModel)karte).Mitglieder, null, typeof(int));

    public static IPropertyInfo PartneranfragekarteAnfrage() => new ClrPropertyInfo("Anfrage", karte => ((PartneranfragekarteViewModel)karte).Anfrage, null, typeof(Partneranfrage));

    public static IPropertyInfo PartneranfrageGestellt() => new ClrPropertyInfo("Gestellt", anfrage => ((Partneranfrage)anfrage).Gestellt, null, typeof(DateTime));

    public static IPropertyInfo PartnerschaftEigenesLogo() => new ClrPropertyInfo("EigenesLogo", seite => ((PartnerschaftViewModel)seite).EigenesLogo, null, typeof(string));

    public static IPropertyInfo PartnerschaftEigenerTag() => new ClrPropertyInfo("EigenerTag", seite => ((PartnerschaftViewModel)seite).EigenerTag, null, typeof(string));

    public static IPropertyInfo PartnerschaftSpedition() => new ClrPropertyInfo("Spedition", seite => ((PartnerschaftViewModel)seite).Spedition, null, typeof(string));

    public static IPropertyInfo RollenknopfAktuell() => new ClrPropertyInfo("Aktuell", knopf => ((Rollenknopf)knopf).Aktuell, null, typeof(bool));

    public static IPropertyInfo PersonalWechsleRolleCommand() => new ClrPropertyInfo("WechsleRolleCommand", seite => ((PersonalViewModel)seite).WechsleRolleCommand, null, typeof(ICommand));

    public static IPropertyInfo RollenknopfFarbe() => new ClrPropertyInfo("Farbe", knopf => ((Rollenknopf)knopf).Farbe, null, typeof(string));

    public static IPropertyInfo RollenknopfName() => new ClrPropertyInfo("Name", knopf => ((Rollenknopf)knopf).Name, null, typeof(string));

    public static IPropertyInfo ScheinstandBald() => new ClrPropertyInfo("Bald", schein => ((Scheinstand)schein).Bald, null, typeof(bool));

    public static IPropertyInfo ScheinstandAbgelaufen() => new ClrPropertyInfo("Abgelaufen", schein => ((Scheinstand)schein).Abgelaufen, null, typeof(bool));

    public static IPropertyInfo ScheinstandText() => new ClrPropertyInfo("Text", schein => ((Scheinstand)schein).Text, null, typeof(string));

    public static IPropertyInfo RollenwechselanfrageUeberschrift() => new ClrPropertyInfo("Ueberschrift", anfrage => ((Rollenwechselanfrage)anfrage).Ueberschrift, null, typeof(string));

    public static IPropertyInfo RollenwechselanfrageUntertitel() => new ClrPropertyInfo("Untertitel", anfrage => ((Rollenwechselanfrage)anfrage).Untertitel, null, typeof(string));

    public static IPropertyInfo PersonalLehneAnfrageAbCommand() => new ClrPropertyInfo("LehneAnfrageAbCommand", seite => ((PersonalViewModel)seite).LehneAnfrageAbCommand, null, typeof(ICommand));

    public static IPropertyInfo PersonalNimmAnfrageAnCommand() => new ClrPropertyInfo("NimmAnfrageAnCommand", seite => ((PersonalViewModel)seite).NimmAnfrageAnCommand, null, typeof(ICommand));

    public static IPropertyInfo RollenfilterText() => new ClrPropertyInfo("Text", filter => ((Rollenfilter)filter).Text, null, typeof(string));

    public static IPropertyInfo RollenkarteFarbe() => new ClrPropertyInfo("Farbe", karte => ((RollenkarteViewModel)karte).Farbe, null, typeof(string));

    public static IPropertyInfo RollenkarteName() => new ClrPropertyInfo("Name", karte => ((RollenkarteViewModel)karte).Name, null, typeof(string));

    public static IPropertyInfo RollenkarteIstInhaberrolle() => new ClrPropertyInfo("IstInhaberrolle", karte => ((RollenkarteViewModel)karte).IstInhaberrolle, null, typeof(bool));

    public static IPropertyInfo RollenkarteIstStartrolle() => new ClrPropertyInfo("IstStartrolle", karte => ((RollenkarteViewModel)karte).IstStartrolle, null, typeof(bool));

    public static IPropertyInfo RollenkarteKurzzeile() => new ClrPropertyInfo("Kurzzeile", karte => ((RollenkarteViewModel)karte).Kurzzeile, null, typeof(string));

    public static IPropertyInfo RollenkarteMitglieder() => new ClrPropertyInfo("Mitglieder", karte => ((RollenkarteViewModel)karte).Mitglieder, null, typeof(ObservableCollection<MitgliedkarteViewModel>));

    public static IPropertyInfo RollenkarteZeigePfeile() => new ClrPropertyInfo("ZeigePfeile", karte => ((RollenkarteViewModel)karte).ZeigePfeile, null, typeof(bool));

    public static IPropertyInfo RollenkarteKannHoch() => new ClrPropertyInfo("KannHoch", karte => ((RollenkarteViewModel)karte).KannHoch, null, typeof(bool));

    public static IPropertyInfo PersonalSchiebeHochCommand() => new ClrPropertyInfo("SchiebeHochCommand", seite => ((PersonalViewModel)seite).SchiebeHochCommand, null, typeof(ICommand));

    public static IPropertyInfo RollenkarteKannRunter() => new ClrPropertyInfo("KannRunter", karte => ((RollenkarteViewModel)karte).KannRunter, null, typeof(bool));

    public static IPropertyInfo PersonalSchiebeRunterCommand() => new ClrPropertyInfo("SchiebeRunterCommand", seite => ((PersonalViewModel)seite).SchiebeRunterCommand, null, typeof(ICommand));
}
