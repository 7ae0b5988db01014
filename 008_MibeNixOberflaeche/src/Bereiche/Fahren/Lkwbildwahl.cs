using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Fahrt;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>Aus dem <see cref="Lkwbildwunsch"/> der Fahrt das Bild. Die Dateinamen entstehen in
/// <see cref="Fahrzeugbild"/>; eine Gestalt ohne Bild gibt ohne Geschrei kein Bild.</summary>
public sealed class Lkwbildwahl : IValueConverter
{
    private static readonly Dictionary<Lkwbildwunsch, Bitmap?> Vorrat = new();

    public object Convert(object? value, Type zielart, object? zusatz, CultureInfo kultur)
    {
        // A request with neither a brand nor a model gets no image and is not cached.
        if (value is not Lkwbildwunsch wunsch || (wunsch.Marke.Length == 0 && wunsch.Modell.Length == 0))
            return AvaloniaProperty.UnsetValue;
        // Misses are cached as null too, so a missing file is looked for only once per request for
        // the life of the process.
        if (!Vorrat.TryGetValue(wunsch, out var bild)) Vorrat[wunsch] = bild = Lade(wunsch);
        // UnsetValue rather than null lets the Image fall back to its own default.
        return bild ?? AvaloniaProperty.UnsetValue;
    }

    /// <summary>Die erste vorhandene Variante in 480 Punkt Breite, nach dem Dekodieren geschlossen —
    /// ein fehlendes oder unlesbares Bild gehört nicht in die Oberfläche.</summary>
    private static Bitmap? Lade(Lkwbildwunsch wunsch)
    {
        var pfad = Pfad(wunsch);
        if (pfad is null) return null;
        // The stream is disposed right after decoding, so the file is not held open while the
        // bitmap is shown.
        try { using var stream = File.OpenRead(pfad); return Bitmap.DecodeToWidth(stream, 480); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException) { return null; }
    }

    /// <summary>Im Paketbereich Assets/Fahrzeuge unter dem Spiel-Unterordner die erste vorhandene Variante.</summary>
    private static string? Pfad(Lkwbildwunsch wunsch)
    {
        var ordner = Path.Combine(AppContext.BaseDirectory, "Assets", "Fahrzeuge",
            Fahrzeugbild.Ordner(wunsch.Spiel, false).Replace('/', Path.DirectorySeparatorChar));
        // The first file that exists wins, so the order of the candidate names sets the priority.
        foreach (var datei in Fahrzeugbild.Dateien(wunsch.Marke, wunsch.Modell))
        {
            var pfad = Path.Combine(ordner, datei);
            if (File.Exists(pfad)) return pfad;
        }
        return null;
    }

    public object ConvertBack(object? value, Type zielart, object? zusatz, CultureInfo kultur) => throw new NotSupportedException();
}
