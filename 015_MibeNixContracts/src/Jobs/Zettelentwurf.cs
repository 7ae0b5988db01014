using System;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Contracts.Jobs
{
    /// <summary>
    /// Der Frachtbrief, so wie ihn die App in der Hand hält, noch bevor der Server ihn angelegt hat.
    ///
    /// Reine Umwandlung, ohne Speicher.
    /// </summary>
    public static class Zettelentwurf
    {
        /// <summary>Den Auftrag, den die gefahrene Strecke laut Telemetrie gerade trägt.</summary>
        public static JobRow AusStand(TelemetrieStand stand, string fahrer, DateTime jetzt)
        {
            // An empty display name falls back to the cargo identifier, so Fracht is filled
            // whenever the telemetry reports either one.
            var fracht = stand.Fracht.Length > 0 ? stand.Fracht : stand.FrachtKennung;

            // Id 0 marks a record the server has not created yet; see Nummerntext.
            return new JobRow(
                Id: 0,
                Fracht: fracht,
                VonStadt: stand.VonStadt,
                NachStadt: stand.NachStadt,
                VonFirma: stand.VonFirma,
                NachFirma: stand.NachFirma,
                GeplantKm: stand.GeplantKm,
                GefahreneKm: 0,
                ErloesBrutto: (decimal)stand.Erloes,
                Status: JobStatus.Laeuft,
                StartZeit: jetzt,
                EndeZeit: null,
                FrachtKg: stand.FrachtKg,
                FrachtSchadenProzent: 0,
                SpritKosten: 0,
                LkwMarke: stand.LkwMarke,
                LkwTyp: stand.LkwName,
                IstAusgabe: false,
                Fahrer: fahrer,
                HerstellpreisCents: 0,
                Spiel: stand.IstAts ? SpielArt.Ats : SpielArt.Ets2);
        }

        /// <summary>Den Auftrag aus der Ablieferungsvorschau; was ihr fehlt, kommt aus dem
        /// laufenden Auftrag, sofern es einen gibt.</summary>
        public static JobRow AusVorschau(Ablieferungsvorschau vorschau, LaufenderAuftrag? laufend,
            string fahrer, DateTime jetzt)
        {
            // A weight of zero in the preview is read as unknown and replaced by the running job's
            // weight, or 0 without one.
            var kg = vorschau.FrachtKg > 0 ? vorschau.FrachtKg : (laufend?.FrachtKg ?? 0);

            // The running job's Id is kept so delivery refers to the same record; without a
            // running job the Id is 0, as for a new one.
            return new JobRow(
                Id: laufend?.Id ?? 0,
                Fracht: vorschau.Fracht.Length > 0 ? vorschau.Fracht : (laufend?.Fracht ?? ""),
                VonStadt: vorschau.VonStadt.Length > 0 ? vorschau.VonStadt : (laufend?.VonStadt ?? ""),
                NachStadt: vorschau.NachStadt.Length > 0 ? vorschau.NachStadt : (laufend?.NachStadt ?? ""),
                VonFirma: null,
                NachFirma: null,
                GeplantKm: laufend?.GeplantKm ?? 0,
                GefahreneKm: 0,
                ErloesBrutto: 0,
                Status: JobStatus.Laeuft,
                StartZeit: jetzt,
                EndeZeit: null,
                FrachtKg: kg,
                FrachtSchadenProzent: vorschau.FrachtSchadenProzent,
                SpritKosten: 0,
                LkwMarke: null,
                LkwTyp: null,
                IstAusgabe: false,
                Fahrer: fahrer,
                HerstellpreisCents: 0,
                Spiel: laufend?.Spiel == (int)SpielArt.Ats ? SpielArt.Ats : SpielArt.Ets2);
        }

        /// <summary>
        /// Positive ids show as "#12"; 0 or below shows the text for "neu".
        /// </summary>
        public static string Nummerntext(int id) => id > 0 ? $"#{id}" : Anzeigetext.Text("neu");
    }
}
