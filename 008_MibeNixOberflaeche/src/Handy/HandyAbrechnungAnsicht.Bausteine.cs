using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Die Auftragskarte der Vorlage aus .3: die Abrechnungskarte, mit den Ressourcen der Anwendung gebaut.</summary>
public partial class HandyAbrechnungAnsicht
{
    private static Control AuftragskarteAufbauen() => BaueAbrechnungskarte(new Anwendungskontext());

    /// <summary>Der Zusammenhang, den die Karte zum Nachschlagen braucht: die Ressourcen der Anwendung.</summary>
    private sealed class Anwendungskontext : IServiceProvider, IAvaloniaXamlIlParentStackProvider
    {
        public IEnumerable<object> Parents => new object?[] { Application.Current }.OfType<object>();

        public object? GetService(Type art) => art.IsInstanceOfType(this) ? this : null;
    }
}
