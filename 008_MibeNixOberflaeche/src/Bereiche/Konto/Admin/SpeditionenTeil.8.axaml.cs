/*
 * Builds the carrier list of an admin account view. Construction starts a load that fetches the
 * account's carriers, the caller's own carriers and, when the profile has an id, that profile's
 * member carriers. Each carrier the user belongs to or may administer becomes an entry, and a
 * notice replaces an empty list. The loading indicator stays visible while this runs.
 */
#pragma warning disable CS0105
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MibeNix.Gemeinsam.Modelle;
using MibeNix.Oberflaeche.Bereiche.Konto.Spediteur;
using MibeNix.Oberflaeche.Bereiche.Spedition;
using MibeNix.Oberflaeche.Dienste;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class SpeditionenTeil : UserControl
    {
        /// <summary>
        /// Each use builds a new two-column grid; Template priority lets a locally set column count
        /// win.
        /// </summary>
        private static readonly FuncTemplate<Panel?> ZweiSpaltenRaster = new(() =>
        {
            var raster = new UniformGrid();
            raster.SetValue(UniformGrid.ColumnsProperty, 2, BindingPriority.Template);
            return raster;
        });

        public SpeditionenTeil()
        {
            InitializeComponent();
            DataContext = this;
            // The load is started but not awaited, so the control appears before its data does.
            _ = AktualisierenAsync();
        }

        public async Task AktualisierenAsync()
        {
            Ladez.IsVisible = true;

            var speditionen = await _konto.SammelnAsync(_schluessel);
            var meineSpeditionenUndMitglieder = await _api.SammelnAsync<List<(SpeditionDto spedi, bool istAdminAktiv, bool istAdminMitgliedschaft)>>(
                "Spedition/Meine", _schluessel);

            List<SpeditionDto>? mitgliedsliste = null;

            if (Profil?.Id != null)
            {
                mitgliedsliste = await _api.SammelnAsync<List<SpeditionDto>>(
                    $"Spedition/ApiMitglieder/{Profil.Id}",
                    _schluessel
                );
            }

            // Carriers are walked from the last index down, so entries appear in reverse order.
            for (int i = speditionen.Count - 1; i >= 0; i--)
            {
                var sped = speditionen[i];

                // Membership needs the carrier in both fetched lists; a null list means not a
                // member.
                var istMitglied =
                    mitgliedsliste != null && mitgliedsliste.Any(m => m.Id == sped.Id) &&
                    meineSpeditionenUndMitglieder != null &&
                    meineSpeditionenUndMitglieder.Any(m => m.spedi.Id == sped.Id);

                // The profile flags short-circuit, so the admin query runs per carrier only when
                // every flag is false.
                var istAdmin =
                    Profil?.IstAdmin == true ||
                    Profil?.IstInfomanager == true ||
                    Profil?.IstNavimanager == true ||
                    Profil?.IstSerivicemanager == true ||
                    await _konto.IstAdminAsync(_schluessel);

                var kannSehen = istMitglied || istAdmin;

                if (!kannSehen)
                    continue;

                var spend = Spedition.GlobaleListe.Finden(sped.Id);

                var (istOffen, nachrichtRoh) = await Spedition.SammlerOffenAsync(sped.Id);

                // With no member data known, refreshing does nothing.
                var refresh = spend?.ZMitglieder is null ? (Func<Task>)(() => Task.CompletedTask) : (Func<Task>)(() => spend.SammelnAsync(_schluessel, false));

                // A raw message wins; otherwise the open state becomes "Ja" or "Nein".
                var stelle = new SpeditionInhalt(sped, nachrichtRoh ?? (istOffen ? "Ja" : "Nein"), refresh);
                InhaltZeile.Children.Add(stelle);

                // With three carriers shown, index 2 gets no separator, while 1 and 0 each get one
                // after them.
                if (speditionen.Count - 1 != i)
                    InhaltZeile.Children.Add(new TemaTrennlinie());
            }

            if (InhaltZeile.Children.Count == 0)
            {
                ZeigeMehr.IsVisible = false;
                InhaltZeile.Children.Add(new TemaText("Hier vor Ort ist der Spediteur nicht eingetragen."));
            }

            Ladez.IsVisible = false;
        }
    }
}
