using Avalonia.Controls;
using Avalonia.Input;
using MibeNix.ViewModels;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
	/// <summary>
	/// Verwaltung der Fahrten. Codebehind dient nur dem Abfangen des
	/// Klicks auf den abgedunkelten Schleier: Während der Fahrtdialog
	/// angezeigt wird, verwirft dieser Klick ihn.
	/// </summary>
	public partial class FahrtenTeil : UserControl
	{
		public FahrtenTeil()
		{
			InitializeComponent();
		}

		private void AufSchleierGeklickt(object? sender, PointerPressedEventArgs e)
		{
			if (DataContext is AdminpanelViewModel vm && vm.ZeigeFahrtdialog)
			{
				vm.VerwirfFahrtdialogCommand.Execute(null);
			}
		}
	}
}
