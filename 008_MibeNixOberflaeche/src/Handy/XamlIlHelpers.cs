using Avalonia.Data.Core;
using MibeNix.Contracts.Dispo;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Steht für die Eigenschaftsangaben, die der XAML-Übersetzer der Auftragszeile von HandyDispoAnsicht.Auftragszeile erzeugt: ein Frachtangebot.</summary>
internal static class XamlIlHelpers
{
    private static IPropertyInfo Angebot<T>(string name, System.Func<Frachtangebot, T> lies) =>
        new ClrPropertyInfo(name, o => lies((Frachtangebot)o), null, typeof(T));

    public static IPropertyInfo uqb() => Angebot(nameof(Frachtangebot.VonStadt), a => a.VonStadt);

    public static IPropertyInfo uqe() => Angebot(nameof(Frachtangebot.VonFirma), a => a.VonFirma);

    public static IPropertyInfo uqh() => Angebot(nameof(Frachtangebot.NachStadt), a => a.NachStadt);

    public static IPropertyInfo uqk() => Angebot(nameof(Frachtangebot.NachFirma), a => a.NachFirma);

    public static IPropertyInfo uqm() => Angebot(nameof(Frachtangebot.Ladungstext), a => a.Ladungstext);

    public static IPropertyInfo uqp() => Angebot(nameof(Frachtangebot.Fracht), a => a.Fracht);

    public static IPropertyInfo uqr() => Angebot(nameof(Frachtangebot.Tonnentext), a => a.Tonnentext);

    public static IPropertyInfo uqt() => Angebot(nameof(Frachtangebot.Preistext), a => a.Preistext);

    public static IPropertyInfo uqv() => Angebot(nameof(Frachtangebot.Bonustext), a => a.Bonustext);

    public static IPropertyInfo uqy() => Angebot(nameof(Frachtangebot.Bonus), a => a.Bonus);

    public static IPropertyInfo urc() => Angebot(nameof(Frachtangebot.Kmtext), a => a.Kmtext);

    public static IPropertyInfo xkg() => Angebot(nameof(Frachtangebot.Fristtext), a => a.Fristtext);
}
