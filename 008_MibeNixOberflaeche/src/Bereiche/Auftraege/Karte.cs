/*
 * Positional records carrying map data (layers, named places, symbols, stops, drivers and boxes),
 * each placed by X and Z coordinates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MibeNix.Contracts.Companies;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public sealed record Kartenschicht(string Pfad, float[] Rahmen, int[][] Zellen);

public sealed record Kartenort(string Name, float X, float Z);

public sealed record Kartensymbol(string Typ, string Bild, float X, float Z);

public sealed record Kartenhalt(float X, float Z, string Ort, string Firma, string Bild);

/// <summary>
/// The last three parameters have defaults, so callers may omit them; driver positions are double,
/// while places, symbols and stops use float.
/// </summary>
public sealed record Kartenfahrer(int Id, string Name, double X, double Z, float Richtung, string Ziel, bool Faehrt, bool Zuletzt = false, MibeNix.Contracts.Companies.Schmuck? Schmuck = null, bool Bus = false);

public sealed record Kartenkasten(string Schild, string Ort, double X, double Z);
