using MibeNix.Oberflaeche.Services;
using Avalonia.Controls;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Interactivity;
using Avalonia.Media;
using MibeNix.Contracts.Portal;
using Avalonia.Styling;
using Avalonia;
using System.Runtime.CompilerServices;
using MibeNix.Gemeinsam.Kontrakt;
using Avalonia.Threading;
using MibeNix.Contracts;
using Avalonia.Markup.Xaml;
using MibeNix.Contracts.Portal.Wetterkalender;
using MibeNix.Oberflaeche.Bereiche.Fahren;
using MibeNix.Oberflaeche.Bereiche.Planungsjournal;
using MibeNix.Oberflaeche.Bereiche.Verwaltungstag;
using MibeNix.Oberflaeche.Gemeinsam;
using MibeNix.Oberflaeche.Hintergruende;
using MibeNix.Oberflaeche.Linse;
using MibeNix.Oberflaeche.Neu;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class DashboardAnsicht : UserControl
{
}
