/*
 * Renders the admin view of live survey connections: connected and pending participant counts, a
 * queue depth with a load rating, latency data and the connected user names. The control follows
 * its DataContext and subscribes to PropertyChanged on the view model's Umfragen object. On each
 * change it redraws everything through Aktualisieren, moving to the UI thread first. A static item
 * template shows entries as buttons that open a survey.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Threading;
using MibeNix.Services;
using MibeNix.ViewModels;
using System;
using System.Linq;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Zeigt alle aktiven SSE-Verbindungen im Admin-Panel an.
/// </summary>
public partial class UmfragenTeil : UserControl
{
    private static readonly ITemplate<Panel?> EintraegePanel = new FuncTemplate<Panel?>(() => new WrapPanel());

    /// <summary>
    /// Each item becomes a button whose text is bound to its Bezeichnung and whose command
    /// parameter is the item itself. Its command is UmfrageOeffnenCommand, taken from the
    /// DataContext of the nearest UserControl ancestor.
    /// </summary>
    private static readonly IDataTemplate EintragVorlage = new FuncDataTemplate<object>((_, _) =>
    {
        var knopf = new Button
        {
            Padding = new Thickness(8, 2, 8, 2),
            Margin = new Thickness(0, 0, 4, 4),
            FontSize = 11.5,
        };
        knopf.Bind(ThemeProperty, knopf.GetResourceObservable("Adminknopf"));
        knopf[!ContentControl.ContentProperty] = new Binding("Bezeichnung");
        knopf[!Button.CommandProperty] = new Binding("DataContext.UmfrageOeffnenCommand")
        {
            RelativeSource = new RelativeSource
            {
                Mode = RelativeSourceMode.FindAncestor,
                AncestorType = typeof(UserControl),
            },
        };
        knopf[!Button.CommandParameterProperty] = new Binding();
        return knopf;
    });

    public UmfragenTeil()
    {
        InitializeComponent();
        Bind();
    }

    private AdminpanelViewModel? _gebunden;

    private void Bind()
    {
        // The handler follows the DataContext, including one assigned after construction.
        DataContextChanged += (_, __) => Anbinden();
        Anbinden();
    }

    private void Anbinden()
    {
        // The handler is removed from the previous view model before one is added to the new one,
        // so a replaced DataContext leaves no handler behind. A DataContext of another type leaves
        // the control unsubscribed.
        if (_gebunden != null)
            _gebunden.Umfragen.PropertyChanged -= BeiAenderung;
        _gebunden = DataContext as AdminpanelViewModel;
        if (_gebunden != null)
            _gebunden.Umfragen.PropertyChanged += BeiAenderung;
        Aktualisieren();
    }

    private void BeiAenderung(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => Aktualisieren();

    private void Aktualisieren()
    {
        // PropertyChanged may be raised off the UI thread, so the call reposts itself there before
        // any control is touched.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => Aktualisieren());
            return;
        }

        var vm = DataContext as AdminpanelViewModel;
        if (vm == null) return;

        // The backlog is truncated to an int and floored at zero. For example, 12.7 becomes 12,
        // which shows the marker and rates the load as "Hohe Last".
        var tiefe = Math.Max(0, (int)(vm.Umfragen.SseRueckstand));
        var gesamt = vm.Umfragen.SseVerbindungen + vm.Umfragen.SseAusstehende;

        Anzahl.Text = gesamt.ToString("#,##0");

        if (vm.Umfragen.SseAusstehende > 0)
            AusstehendeAnzahl.Text = $"{vm.Umfragen.SseVerbindungen} verbunden · {vm.Umfragen.SseAusstehende} ausstehend";
        else
            AusstehendeAnzahl.Text = vm.Umfragen.SseVerbindungen == 1 ? "1 Teilnehmer online (SSE/Polling)" : $"{vm.Umfragen.SseVerbindungen} Teilnehmer online (SSE/Polling)";

        Tiefe.Text = tiefe.ToString("#,##0");
        TiefeMarkierer.IsVisible = tiefe > 10;

        // Leistungsstatus nach Warteschlangentiefe einordnen
        var zeile = vm.Umfragen.Leistungsdaten;
        // Arms are tested from top to bottom, so a depth of 25 takes the first arm rather than the
        // one for more than 10.
        var (symbol, farbe, meldung) = tiefe switch
        {
            > 20 => ("✕", "#777777", "Sehr hohe Last — Ausnahmefälle treten auf"),
            > 10 => ("⚠", "#F0B429", "Hohe Last — es kann zu Verzögerungen kommen"),
            > 5 => ("◈", "#888888", "Mäßige Last — leichte Verzögerungen möglich"),
            > 0 => ("✓", "#38A169", "Normale Last"),
            _ => ("✓", "#38A169", "Leerlauf — keine Anfragen vorhanden"),
        };

        Leistung.Content = $"{symbol} Leistung: {meldung}  ({zeile.Pfad}, P95 {zeile.P95:0} ms)";

        // The user list comes from a static service, not from the view model, and it stays
        // unchanged while that service is null.
        if (MainWindow._umfragenService != null)
            BenutzerListe.ItemsSource = MainWindow._umfragenService.VerbundeneBenutzernamen();
    }
}
