/*
 * Gives the Avalonia user control DispoAnsicht a public parameterless constructor, so it can be
 * created with no arguments.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Data;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Berechtigung;
using MibeNix.Gemeinsam.Logging;
using MibeNix.Gemeinsam.Modelle.Meldung;
using MibeNix.Gemeinsam.Modelle.Meldung.MeldungTypen;
using MibeNix.Gemeinsam.Modelle.Audit;
using MibeNix.Gemeinsam.Modelle.Audit.AuditTypen;
using MibeNix.Gemeinsam.Modelle.Dispo;
using GemeinsamStatus = MibeNix.Gemeinsam.Modelle.Dispo.DispoAuftragStatus;
using MibeNix.Gemeinsam.Modelle.Dispo.Filter;
using MibeNix.Gemeinsam.Modelle.Dispo.Dashboard;
using MibeNix.Oberflaeche.Navigation;
using MibeNix.Oberflaeche.Navigation.Verzeichnis;
using PsGemOfo = global::MibeNix.Gemeinsam.Modelle.Oberfläche;
namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class DispoAnsicht : UserControl
{
    /// <summary>
    /// The body is empty, so building the control only runs the base UserControl constructor.
    /// Nothing here loads markup, wires events or sets a data context.
    /// </summary>
    public DispoAnsicht()
    {
    }
}
