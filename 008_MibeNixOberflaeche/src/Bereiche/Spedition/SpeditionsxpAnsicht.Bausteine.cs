using System;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class SpeditionsxpAnsicht
{
    private partial class XamlClosure_54
    {
        private static XamlIlContext.Context<SpeditionsxpAnsicht> CreateContext(IServiceProvider dienste) => new(dienste);

        /// <summary>Der Inhalt der Optionsvorlage aus Build_9: der Knopf der Option, wie Build_8 ihn baut.</summary>
        public static object Build_10(IServiceProvider dienste) => Build_8(dienste);
    }
}
