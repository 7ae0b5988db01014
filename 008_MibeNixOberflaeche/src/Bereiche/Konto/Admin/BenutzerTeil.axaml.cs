/*
 * Avalonia user control whose constructor builds its interface from the paired markup file.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class BenutzerTeil : UserControl
    {
        public BenutzerTeil()
        {
            // Creates the controls declared in markup; named controls are not available before
            // this call.
            InitializeComponent();
        }
    }
}
