/*
 * Code-behind for an Avalonia user control whose constructor only builds the layout declared in
 * its paired markup.
 */
using System.Net.Http.Json;

using Avalonia.Controls;
using Avalonia.Threading;

using MibeNix.Contracts.Models.Multitenancy;
using MibeNix.Contracts.Models.Spedition;
using MibeNix.Gemeinsam.Dienste;
using MibeNix.Oberflaeche.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PersonalAnsicht : UserControl
{
    public PersonalAnsicht()
    {
        // Loads the markup; named controls from it are available only after this call.
        InitializeComponent();
    }
}
