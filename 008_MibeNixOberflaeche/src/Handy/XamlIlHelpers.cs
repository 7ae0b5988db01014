using Avalonia.Data.Core;
using MibeNix.Contracts.Dispo;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Steht für die Eigenschaftsangaben, die der XAML-Übersetzer der Auftragszeile von HandyDispoAnsicht.Auftragszeile erzeugt: ein Frachtangebot.</summary>
internal static class XamlIlHelpers
{
    private static IPropertyInfo Angebot<T>(string name, System.Func<Frachtangebot, T> lies) =>
        new ClrPropertyInfo(name, o => lies((Frachtangebot)o), null, typeof(T));

    public static IPropertyInfo VonStadt() => Angebot(nameof(Frachtangebot.VonStadt), a => a.VonStadt);

    public static IPropertyInfo VonFirma() => Angebot(nameof(Frachtangebot.VonFirma), a => a.VonFirma);

    public static IPropertyInfo NachStadt() => Angebot(nameof(Frachtangebot.NachStadt), a => a.NachStadt);

    public static IPropertyInfo NachFirma() => Angebot(nameof(Frachtangebot.NachFirma), a => a.NachFirma);

    public static IPropertyInfo Ladungstext() => Angebot(nameof(Frachtangebot.Ladungstext), a => a.Ladungstext);

    public static IPropertyInfo Fracht() => Angebot(nameof(Frachtangebot.Fracht), a => a.Fracht);

    public static IPropertyInfo Tonnentext() => Angebot(nameof(Frachtangebot.Tonnentext), a => a.Tonnentext);

    public static IPropertyInfo Preistext() => Angebot(nameof(Frachtangebot.Preistext), a => a.Preistext);

    public static IPropertyInfo Bonustext() => Angebot(nameof(Frachtangebot.Bonustext), a => a.Bonustext);

    public static IPropertyInfo Bonus() => Angebot(nameof(Frachtangebot.Bonus), a => a.Bonus);

    public static IPropertyInfo Kmtext() => Angebot(nameof(Frachtangebot.Kmtext), a => a.Kmtext);

    public static IPropertyInfo Fristtext() => Angebot(nameof(Frachtangebot.Fristtext), a => a.Fristtext);
}
