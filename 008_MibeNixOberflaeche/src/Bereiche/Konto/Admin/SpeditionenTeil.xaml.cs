/*
 * Builds the admin panel's chip area: a wrapping panel and one button per item, each showing its
 * item through a looked-up template and calling the owning control's management command with the
 * item's EigentuemerId.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Styling;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Freie Firmenchips im Admin-Panel.
/// </summary>
public partial class SpeditionenTeil : UserControl
{
    public SpeditionenTeil()
    {
        InitializeComponent();
    }

    private Panel BaueChipFlaeche()
    {
        return new WrapPanel();
    }

    private Button BaueChipKnopf()
    {
        var knopf = new Button();

        // If the resource is missing or is not a ControlTheme, the button keeps its default theme.
        if (this.TryFindResource("PsHuelle", out var huelle) && huelle is ControlTheme thema)
        {
            knopf.Theme = thema;
        }

        knopf.Padding = new Thickness(0, 0, 0, 0);
        knopf.Margin = new Thickness(0, 0, 6, 6);

        // A path-less binding passes the button's own DataContext, the chip's item, as content.
        knopf.Bind(ContentControl.ContentProperty, new Binding());

        if (this.TryFindResource("Firmenchipknopf", out var vorlage) && vorlage is IDataTemplate chipVorlage)
        {
            knopf.ContentTemplate = chipVorlage;
        }

        // The command lives on the nearest ancestor UserControl's DataContext, not on the chip's
        // item.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext." + nameof(AdminpanelViewModel.VerwaltungOeffnenCommand))
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl),
            },
        });

        knopf.Bind(Button.CommandParameterProperty, new Binding("EigentuemerId"));

        return knopf;
    }
}
