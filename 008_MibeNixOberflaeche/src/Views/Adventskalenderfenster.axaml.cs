using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;

namespace MibeNix.Oberflaeche.Views
{
    public partial class Adventskalenderfenster : Window
    {
        public static readonly StyledProperty<double> LaufwegProperty =
            AvaloniaProperty.Register<Adventskalenderfenster, double>(nameof(Laufweg));
        public double Laufweg
        {
            get => GetValue(LaufwegProperty);
            set => SetValue(LaufwegProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0")]
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
            {
                var scope = this.FindNameScope();
                this.Buehne = scope?.Find<global::Avalonia.Controls.Canvas>("Buehne");
                this.Himmel = scope?.Find<global::Avalonia.Controls.Canvas>("Himmel");
                this.StrasseRand = scope?.Find<global::Avalonia.Controls.Shapes.Path>("StrasseRand");
                this.StrasseAsphalt = scope?.Find<global::Avalonia.Controls.Shapes.Path>("StrasseAsphalt");
                this.StrasseLinie = scope?.Find<global::Avalonia.Controls.Shapes.Path>("StrasseLinie");
                this.Tuerliste = scope?.Find<global::Avalonia.Controls.ItemsControl>("Tuerliste");
                this.Lkw = scope?.Find<global::Avalonia.Controls.Viewbox>("Lkw");
                this.Rad1 = scope?.Find<global::Avalonia.Controls.Panel>("Rad1");
                this.Rad2 = scope?.Find<global::Avalonia.Controls.Panel>("Rad2");
                this.Rad3 = scope?.Find<global::Avalonia.Controls.Panel>("Rad3");
                this.Schleier = scope?.Find<global::Avalonia.Controls.Panel>("Schleier");
                this.Gkarte = scope?.Find<global::Avalonia.Controls.Border>("Gkarte");
                this.Gbild = scope?.Find<global::Avalonia.Controls.Panel>("Gbild");
                this.Kiste = scope?.Find<global::Avalonia.Controls.Image>("Kiste");
                this.Funkenflaeche = scope?.Find<global::Avalonia.Controls.Canvas>("Funkenflaeche");
            }
        }
    }
}
