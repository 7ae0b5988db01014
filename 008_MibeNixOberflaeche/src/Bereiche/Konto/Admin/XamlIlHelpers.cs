using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using MibeNix.Contracts.Companies;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin.CompiledAvaloniaXaml
{
    /// <summary>Der Zusammenhang, den die kompilierten Bauteile der Admin-Teile beim Bauen führen.</summary>
    internal static class XamlIlContext
    {
        /// <summary>Elternstapel, Wurzel und die gerade gesetzte Eigenschaft eines Bauteils von <typeparamref name="TAnsicht"/>.</summary>
        internal sealed class Context<TAnsicht>(IServiceProvider? dienste) : IServiceProvider, IAvaloniaXamlIlParentStackProvider, IProvideValueTarget
        {
            private readonly List<object> _eltern = [];

            public object? IntermediateRoot { get; set; }

            public object? ProvideTargetProperty { get; set; }

            public IEnumerable<object> Parents => Enumerable.Reverse(_eltern)
                .Concat((dienste?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) as IAvaloniaXamlIlParentStackProvider)?.Parents ?? []);

            public object TargetObject => _eltern.Count > 0 ? _eltern[^1] : IntermediateRoot!;

            public object TargetProperty => ProvideTargetProperty!;

            public void PushParent(object elter) => _eltern.Add(elter);

            public void PopParent() => _eltern.RemoveAt(_eltern.Count - 1);

            public object? GetService(Type art) => art.IsInstanceOfType(this) ? this : dienste?.GetService(art);
        }
    }

    /// <summary>Die Setzer, die die Bauteile für Werte aus Erweiterungen rufen: eine Bindung wird gebunden, sonst gesetzt.</summary>
    internal static class XamlDynamicSetters
    {
        private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
        {
            if (wert is BindingBase bindung)
                ziel.Bind(eigenschaft, bindung);
            else
                ziel.SetValue(eigenschaft, wert);
        }

        public static void SetzeThema(StyledElement ziel, object? wert) => Setze(ziel, StyledElement.ThemeProperty, wert);

        public static void SetzeSchrift(TextBlock ziel, object? wert) => Setze(ziel, TextBlock.FontFamilyProperty, wert);

        public static void SetzeRahmenpinsel(Border ziel, object? wert) => Setze(ziel, Border.BorderBrushProperty, wert);

        public static void SetzeVordergrund(TextBlock ziel, object? wert) => Setze(ziel, TextBlock.ForegroundProperty, wert);

        public static void SetzeBefehlsparameter(Button ziel, object? wert) => Setze(ziel, Button.CommandParameterProperty, wert);

        public static void SetzeInhalt(ContentControl ziel, object? wert) => Setze(ziel, ContentControl.ContentProperty, wert);
    }

    /// <summary>Die Eigenschaftsangaben der Bindungen in BenutzerTeil.Akte und EreignisseTeil.Gruppenzeile.</summary>
    internal static class XamlIlHelpers
    {
        /// <summary>Eine Eigenschaft, die nach ihrem Namen am jeweiligen Eintrag gelesen wird.</summary>
        private static IPropertyInfo Nach(string name) =>
            new ClrPropertyInfo(name, o => o.GetType().GetProperty(name)?.GetValue(o), null, typeof(object));

        // BenutzerTeil: Abschnitt der Akte (wie AbschnittVorlage in BenutzerTeil.2.axaml), Textzeile, Schritt mit Knopf.
        public static IPropertyInfo AbschnittsTitel() => Nach("AbschnittsTitel");

        public static IPropertyInfo ProfilZeilenText() => Nach("ProfilZeilenText");

        public static IPropertyInfo Text() => Nach("Text");

        public static IPropertyInfo AktenschrittTitel() => new ClrPropertyInfo(nameof(Aktenschrittknopf.Titel), o => ((Aktenschrittknopf)o).Titel, null, typeof(string));

        public static IPropertyInfo AktenschrittSatz() => new ClrPropertyInfo(nameof(Aktenschrittknopf.Satz), o => ((Aktenschrittknopf)o).Satz, null, typeof(string));

        public static IPropertyInfo AktenschrittKnopf() => new ClrPropertyInfo(nameof(Aktenschrittknopf.Knopf), o => ((Aktenschrittknopf)o).Knopf, null, typeof(Benutzereingriffknopf));

        public static IPropertyInfo EingriffknopfRot() => new ClrPropertyInfo(nameof(Benutzereingriffknopf.Rot), o => ((Benutzereingriffknopf)o).Rot, null, typeof(bool));

        public static IPropertyInfo EingriffknopfGruen() => new ClrPropertyInfo(nameof(Benutzereingriffknopf.Gruen), o => ((Benutzereingriffknopf)o).Gruen, null, typeof(bool));

        public static IPropertyInfo EingriffknopfText() => new ClrPropertyInfo(nameof(Benutzereingriffknopf.Text), o => ((Benutzereingriffknopf)o).Text, null, typeof(string));

        public static IPropertyInfo BenutzerSchrittCommand() => new ClrPropertyInfo(nameof(AdminpanelViewModel.BenutzerSchrittCommand), o => ((AdminpanelViewModel)o).BenutzerSchrittCommand, null, typeof(ICommand));

        public static IPropertyInfo AktenschrittZeigeKnopf() => new ClrPropertyInfo(nameof(Aktenschrittknopf.ZeigeKnopf), o => ((Aktenschrittknopf)o).ZeigeKnopf, null, typeof(bool));

        // EreignisseTeil: eine Ereignisgruppe als Zeile.
        private static IPropertyInfo Gruppe<T>(string name, Func<Ereignisgruppe, T> lies) =>
            new ClrPropertyInfo(name, o => lies((Ereignisgruppe)o), null, typeof(T));

        public static IPropertyInfo GruppeAmpelbereich() => Gruppe(nameof(Ereignisgruppe.Ampelbereich), g => g.Ampelbereich);

        public static IPropertyInfo GruppeTitel() => Gruppe(nameof(Ereignisgruppe.Titel), g => g.Titel);

        public static IPropertyInfo GruppeUnterzeile() => Gruppe(nameof(Ereignisgruppe.Unterzeile), g => g.Unterzeile);

        public static IPropertyInfo GruppeHatUnterzeile() => Gruppe(nameof(Ereignisgruppe.HatUnterzeile), g => g.HatUnterzeile);

        public static IPropertyInfo GruppeUrsacheRot() => Gruppe(nameof(Ereignisgruppe.UrsacheRot), g => g.UrsacheRot);

        public static IPropertyInfo GruppeUrsache() => Gruppe(nameof(Ereignisgruppe.Ursache), g => g.Ursache);

        public static IPropertyInfo GruppeUrsacheCyan() => Gruppe(nameof(Ereignisgruppe.UrsacheCyan), g => g.UrsacheCyan);

        public static IPropertyInfo GruppeUrsacheGelb() => Gruppe(nameof(Ereignisgruppe.UrsacheGelb), g => g.UrsacheGelb);

        public static IPropertyInfo GruppeUrsacheGrau() => Gruppe(nameof(Ereignisgruppe.UrsacheGrau), g => g.UrsacheGrau);

        public static IPropertyInfo GruppeAnzahl() => Gruppe(nameof(Ereignisgruppe.Anzahl), g => g.Anzahl);

        public static IPropertyInfo GruppeFahrer() => Gruppe(nameof(Ereignisgruppe.Fahrer), g => g.Fahrer);

        public static IPropertyInfo OeffneEreignisgruppeCommand() => new ClrPropertyInfo(nameof(AdminpanelViewModel.OeffneEreignisgruppeCommand), o => ((AdminpanelViewModel)o).OeffneEreignisgruppeCommand, null, typeof(ICommand));

        // UmfragenTeil: eine Frage der neuen Umfrage (BaueFrage), die Schieber am Adminpanel.
        private static IPropertyInfo Frage<T>(string name, Func<Neuefrage, T> lies) =>
            new ClrPropertyInfo(name, o => lies((Neuefrage)o), null, typeof(T));

        public static IPropertyInfo FrageNummer() => Frage(nameof(Neuefrage.Nummer), f => f.Nummer);

        public static IPropertyInfo FrageText() => new ClrPropertyInfo(nameof(Neuefrage.Text), o => ((Neuefrage)o).Text, (o, wert) => ((Neuefrage)o).Text = (string)wert!, typeof(string));

        public static IPropertyInfo FrageWaehleSterneCommand() => Frage(nameof(Neuefrage.WaehleSterneCommand), f => (ICommand)f.WaehleSterneCommand);

        public static IPropertyInfo FrageIstSterne() => Frage(nameof(Neuefrage.IstSterne), f => f.IstSterne);

        public static IPropertyInfo FrageIstFreitext() => Frage(nameof(Neuefrage.IstFreitext), f => f.IstFreitext);

        public static IPropertyInfo FrageWaehleFreitextCommand() => Frage(nameof(Neuefrage.WaehleFreitextCommand), f => (ICommand)f.WaehleFreitextCommand);

        public static IPropertyInfo FrageKannHoch() => Frage(nameof(Neuefrage.KannHoch), f => f.KannHoch);

        public static IPropertyInfo FrageHochCommand() => new ClrPropertyInfo(nameof(AdminpanelViewModel.FrageHochCommand), o => ((AdminpanelViewModel)o).FrageHochCommand, null, typeof(ICommand));

        public static IPropertyInfo FrageKannRunter() => Frage(nameof(Neuefrage.KannRunter), f => f.KannRunter);

        public static IPropertyInfo FrageRunterCommand() => new ClrPropertyInfo(nameof(AdminpanelViewModel.FrageRunterCommand), o => ((AdminpanelViewModel)o).FrageRunterCommand, null, typeof(ICommand));

        public static IPropertyInfo FrageEntfernenCommand() => new ClrPropertyInfo(nameof(AdminpanelViewModel.FrageEntfernenCommand), o => ((AdminpanelViewModel)o).FrageEntfernenCommand, null, typeof(ICommand));
    }
}

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    /// <summary>Das Binden mit Anker, wie AuffaelligTeil.Botfall es ruft: ein Ziel außerhalb des Baums liest den DataContext seines Ankers.</summary>
    internal static class Ankerbindung
    {
        public static void Bind(this AvaloniaObject ziel, AvaloniaProperty eigenschaft, BindingBase bindung, object anker)
        {
            if (bindung is Binding pfad && anker is StyledElement element)
                bindung = new Binding("DataContext." + pfad.Path) { Source = element };
            ziel.Bind(eigenschaft, bindung);
        }
    }

    public partial class BenutzerTeil
    {
        private static CompiledAvaloniaXaml.XamlIlContext.Context<BenutzerTeil> CreateContext(IServiceProvider dienste) => new(dienste);
    }

    public partial class EreignisseTeil
    {
        private static CompiledAvaloniaXaml.XamlIlContext.Context<EreignisseTeil> CreateContext(IServiceProvider dienste) => new(dienste);
    }

    public partial class UmfragenTeil
    {
        private partial class XamlClosure_31
        {
            private static global::CompiledAvaloniaXaml.XamlIlContext.Context<UmfragenTeil> CreateContext(IServiceProvider dienste) => new(dienste);
        }
    }
}
