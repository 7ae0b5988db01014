using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
/// Code-behind der Handy-Finanzen-Ansicht. Die Oberfläche steht im XAML;
/// diese Datei bleibt schlank.
/// </summary>
public partial class HandyFinanzenAnsicht : UserControl;
