using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Media;
using MibeNix.Auftraege;
using MibeNix.Contracts.Jobs;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

/// <summary>
/// Code-behind: beantwortet die Logik, die das Binden nicht trägt — den
/// Frachtbrief aus zweierlei Zeilen, die Abrisskante aus der Höhe der Zeile,
/// den Klick auf den Schleier, das Vollbild des Belegs.
/// </summary>
public partial class AuftraegeAnsicht : UserControl
{
    /// <summary>Frachtbrief: Auftrag + Ablieferung (Benennung) → Informationsschild.</summary>
    public static readonly IMultiValueConverter Zettelbau = new FuncMultiValueConverter<object, Control?>(
        werte =>
        {
            var liste = werte.ToList();
            // Expects exactly three bound values: the job, the delivery record and a flag. Any
            // other count, a non-job first value or a flag other than true yields no note.
            if (liste is { Count: 3 }
                && liste[0] is JobRow auftrag
                && liste[2] is true)
            {
                // The delivery record may be missing or of another type; it is then passed as
                // null.
                return Frachtbrief.Erzeuge(auftrag, liste[1] as Ablieferprotokoll, null);
            }

            return null;
        });

    /// <summary>Abrisskante: Punkt 24 Bildpunkte über der Unterkante der Zeile;
    /// nie unter null.</summary>
    public static readonly IValueConverter Abrisskante = new FuncValueConverter<double, Point>(
        hoehe => new Point(0.75, Math.Max(0, hoehe - 24)));

    public AuftraegeAnsicht() => InitializeComponent();

    /// <summary>Klick auf den Schleier — keinen Schlag tiefer.</summary>
    private void AufSchleier(object sender, PointerPressedEventArgs e)
    {
        if (DataContext is AuftraegeViewModel ansicht)
        {
            ansicht.SchliesseCommand.Execute(null);
        }

        // Marked handled even without a view model, so the press never reaches controls beneath
        // the overlay.
        e.Handled = true;
    }

    /// <summary>Linksklick auf einen Beleg des Streifens zeigt ihn im Vollbild.</summary>
    private void AufBelegGeklickt(object? sender, PointerReleasedEventArgs e)
    {
        // Only a release that began with a left press counts; other buttons leave the event
        // unhandled.
        if (e.InitialPressMouseButton != MouseButton.Left)
        {
            return;
        }

        if (sender is not Control { DataContext: Belegbild beleg })
        {
            return;
        }

        // The owner is null when the top level is not a Window.
        Bildschau.ZeigeAsync(beleg.Pfad, TopLevel.GetTopLevel(this) as Window);
        e.Handled = true;
    }
}
