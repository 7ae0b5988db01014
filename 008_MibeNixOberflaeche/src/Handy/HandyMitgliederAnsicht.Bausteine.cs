using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Die Bausteine, die die übersetzte Form der Mitgliederansicht ruft, und ihr Aufruf nach dem Laden.</summary>
public partial class HandyMitgliederAnsicht
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Befuellen(new Baukontext(this), this);
    }

    private partial class Vorlagen
    {
        private static HandyMitgliederAnsicht Wurzel(IServiceProvider dienste) =>
            (HandyMitgliederAnsicht)((IRootObjectProvider)dienste.GetService(typeof(IRootObjectProvider))!).RootObject;

        /// <summary>Die Karte: abgerundeter Rahmen auf der Seitenleistenfarbe.</summary>
        public static object BaueKartenthema(IServiceProvider dienste) => new ControlTheme(typeof(Border))
        {
            Setters =
            {
                new Setter(Decorator.PaddingProperty, new Thickness(14, 12, 14, 12)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 10)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(12)),
                new Setter(Border.BackgroundProperty, Ressource(dienste, "PsBrushSidebar")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, Ressource(dienste, "PsBrushBorder")),
            }
        };

        /// <summary>Kleiner Hinweistext auf PsMessname.</summary>
        public static object BaueKleinthema(IServiceProvider dienste) => new ControlTheme(typeof(TextBlock))
        {
            BasedOn = Ressource(dienste, "PsMessname") as ControlTheme,
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 12.5),
                new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap),
            }
        };

        /// <summary>Feldname über einer Eingabe, auf Klein.</summary>
        public static object BaueFeldnamenthema(IServiceProvider dienste) => new ControlTheme(typeof(TextBlock))
        {
            BasedOn = Ressource(dienste, "Klein") as ControlTheme,
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(0, 12, 0, 5)) }
        };

        /// <summary>Eine Anfrage des Teams mit Annehmen und Ablehnen.</summary>
        public static object BaueAnfragezeile(IServiceProvider dienste) => Wurzel(dienste).BaueAnfrage();

        /// <summary>Ein Mitglied in der Rollenkarte.</summary>
        public static object BaueMitgliedzeile(IServiceProvider dienste) => ErstelleMitgliedZeile(dienste);

        /// <summary>Eine Rechtegruppe: Name und Zähler, darunter ihre Rechte.</summary>
        public static object BaueRechtgruppe(IServiceProvider dienste)
        {
            var ansicht = Wurzel(dienste);
            var name = new TextBlock { Margin = new Thickness(0, 10, 0, 4) };
            Setze(name, StyledElement.ThemeProperty, Ressource(dienste, "PsLabel"));
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            var zaehler = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            Setze(zaehler, StyledElement.ThemeProperty, Ressource(dienste, "PsZaehlertext"));
            zaehler.Bind(TextBlock.TextProperty, new Binding("Zaehler"));
            Grid.SetColumn(zaehler, 1);
            var rechte = new ItemsControl { ItemTemplate = new FuncDataTemplate<object>((_, _) => ansicht.BaueRechtzeile()) };
            rechte.Bind(ItemsControl.ItemsSourceProperty, new Binding("Haken"));
            return new StackPanel
            {
                Children = { new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Children = { name, zaehler } }, rechte }
            };
        }
    }

    /// <summary>Was der XAML-Lader den Bausteinen als Zusammenhang gibt: die Ansicht als Wurzel, ihre Ressourcen und die der Anwendung.</summary>
    private sealed class Baukontext(HandyMitgliederAnsicht ansicht) : IServiceProvider, IAvaloniaXamlIlParentStackProvider, IRootObjectProvider
    {
        public IEnumerable<object> Parents => new object?[] { ansicht, Application.Current }.OfType<object>();

        public object RootObject => ansicht;

        public object IntermediateRootObject => ansicht;

        public object? GetService(Type art) => art.IsInstanceOfType(this) ? this : null;
    }
}
