/*
 * Code-behind for a user control whose constructor does nothing but load its markup; the class
 * holds no state or logic of its own.
 */
namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;

using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Text.Json;

public partial class DispoAnsicht : UserControl
{
    public DispoAnsicht()
    {
        // Builds the control tree from the XAML that belongs to this class; without this call the
        // control would show nothing.
        AvaloniaXamlLoader.Load(this);
    }
}
