/*
 * Turns telemetry data into a provisional JobRow without storing anything. AusStand maps a live
 * TelemetrieStand into a running job. AusVorschau builds one from a delivery preview and fills its
 * gaps from the running order, if there is one. Nummerntext formats a job id for display.
 */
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
            // An empty cargo name falls back to the cargo identifier, so Fracht "" with
            // FrachtKennung "x" gives "x".
            var fracht = stand.Fracht.Length > 0 ? stand.Fracht : stand.FrachtKennung;

            // Id and UserId stay 0, and distance, damage and top speed start at 0. The job is
            // always Laeuft and unsettled, and the game follows IstAts.
            return new JobRow(
                Id: 0,
                CargoName: fracht,
                SourceCity: stand.VonStadt,
                DestinationCity: stand.NachStadt,
                SourceCompany: stand.VonFirma,
                DestinationCompany: stand.NachFirma,
                PlannedDistanceKm: stand.GeplantKm,
                ActualDistanceKm: 0,
                GrossIncome: (decimal)stand.Erloes,
                Status: JobStatus.Laeuft,
                StartedAt: jetzt,
                FinishedAt: null,
                CargoMassKg: stand.FrachtKg,
                CargoDamagePercent: 0,
                MaxSpeedKmh: 0,
                TruckBrand: stand.LkwMarke,
                TruckName: stand.LkwName,
                IsSettled: false,
                DriverName: fahrer,
                UserId: 0,
                Game: stand.IstAts ? SpielArt.Ats : SpielArt.Ets2);
        }

        /// <summary>Den Auftrag aus der Ablieferungsvorschau; was ihr fehlt, kommt aus dem
        /// laufenden Auftrag, sofern es einen gibt.</summary>
        public static JobRow AusVorschau(Ablieferungsvorschau vorschau, LaufenderAuftrag? laufend,
            string fahrer, DateTime jetzt)
        {
            // The preview's mass wins only when positive. With a preview of 0 and a running order
            // of 12000 the result is 12000. Without a running order it is 0.
            var kg = vorschau.FrachtKg > 0 ? vorschau.FrachtKg : (laufend?.FrachtKg ?? 0);

            // Company, truck and gross income are left empty or zero. The game is Ats only when
            // the running order's Spiel equals Ats, so a null order gives Ets2.
            return new JobRow(
                Id: laufend?.Id ?? 0,
                CargoName: vorschau.Fracht.Length > 0 ? vorschau.Fracht : (laufend?.Fracht ?? ""),
                SourceCity: vorschau.VonStadt.Length > 0 ? vorschau.VonStadt : (laufend?.VonStadt ?? ""),
                DestinationCity: vorschau.NachStadt.Length > 0 ? vorschau.NachStadt : (laufend?.NachStadt ?? ""),
                SourceCompany: null,
                DestinationCompany: null,
                PlannedDistanceKm: laufend?.GeplantKm ?? 0,
                ActualDistanceKm: 0,
                GrossIncome: 0,
                Status: JobStatus.Laeuft,
                StartedAt: jetzt,
                FinishedAt: null,
                CargoMassKg: kg,
                CargoDamagePercent: vorschau.FrachtSchadenProzent,
                MaxSpeedKmh: 0,
                TruckBrand: null,
                TruckName: null,
                IsSettled: false,
                DriverName: fahrer,
                UserId: 0,
                Game: laufend?.Spiel == (int)SpielArt.Ats ? SpielArt.Ats : SpielArt.Ets2);
        }

        /// <summary>
        /// An id of 5 gives "#5". An id of 0 or below gives the display text for "neu".
        /// </summary>
        public static string Nummerntext(int id) => id > 0 ? $"#{id}" : Anzeigetext.Text("neu");
    }
}
