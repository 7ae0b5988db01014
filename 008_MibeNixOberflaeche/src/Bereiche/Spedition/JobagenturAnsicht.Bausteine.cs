using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class JobagenturAnsicht
{
    /// <summary>Die Bewerberkarte aus Build_28; ihre Vorlagen Gesicht, Fahrstil und Werte aus Build_21, Build_22 und Build_24.</summary>
    private void VerbindeBewerber()
    {
        var kontext = new XamlIlContext.Context<JobagenturAnsicht>(null) { RootObject = this };
        kontext.PushParent(this);
        Resources["JaGesicht"] = new FuncDataTemplate<Bewerberkarte>((_, _) => (Control)XamlClosure_49.Build_21(kontext));
        Resources["JaFahrstil"] = XamlClosure_49.Build_22(kontext);
        Resources["JaWerte"] = XamlClosure_49.Build_24(kontext);
        Bewerberliste.ItemTemplate = new FuncDataTemplate<Bewerberkarte>((_, _) => (Control)XamlClosure_49.Build_28(kontext));
    }

    private partial class XamlClosure_49
    {
        /// <summary>Der Inhalt der Vorlage ohne Datentyp: die Erfahrung des Bewerbers.</summary>
        public static object Build_25(IServiceProvider dienste) =>
            new TextBlock { [!TextBlock.TextProperty] = new Binding("Erfahrungstext") };
    }
}
