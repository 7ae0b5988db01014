using System;

namespace MibeNix.Contracts.Companies;

/// <summary>Datensatz eines Speditions-Betriebs.</summary>
public sealed record SpeditionRow(
    int Id, string Name, string Tag, string Beschreibung, string LogoUrl, string Iban,
    int Mitglieder, DateTime Gegruendet, string DiscordWebhook, string DiscordBewerbungsWebhook,
    decimal SpesenProTag, int MaxLkwProFahrer, int HoechstTempoEts2, int HoechstTempoAts,
    int SchadensberichtAb, decimal AbkuehlungProKm, decimal Mietpreis, decimal Stornogebuehr,
    bool NimmtBewerbungen,
    bool MautZahltFahrer = false, int BussgeldRegel = 0, int KmZeitraum = 0,
    int Lohntag = 1, bool LkwDarlehen = false, int Darlehensaustritt = 0);
