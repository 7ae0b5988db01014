using System;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public partial class NiederlassungsblattAnsicht
{
    private partial class XamlClosure_38
    {
        private static global::CompiledAvaloniaXaml.XamlIlContext.Context<NiederlassungsblattAnsicht> CreateContext(IServiceProvider dienste) => new(dienste);
    }
}
