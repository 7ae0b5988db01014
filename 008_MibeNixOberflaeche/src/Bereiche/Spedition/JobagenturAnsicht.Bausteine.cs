using System;
using Avalonia.Controls;
using Avalonia.Data;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class JobagenturAnsicht
{
    private partial class XamlClosure_49
    {
        /// <summary>Der Inhalt der Vorlage ohne Datentyp: der Eintrag als Text.</summary>
        public static object Build_25(IServiceProvider dienste) =>
            new TextBlock { [!TextBlock.TextProperty] = new Binding() };
    }
}
