/*
 * Avalonia user control whose content and layout come entirely from its XAML markup, with no logic
 * of its own.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using MibeNix.Anmeldung;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Konto
{
    public partial class EinrichtungAnsicht : UserControl
    {
        public EinrichtungAnsicht()
        {
            // Builds the control from its XAML; skipping this would leave the control empty.
            InitializeComponent(true);
        }
    }
}
