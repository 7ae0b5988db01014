/*
 * Device seen across accounts. Zeile lists the shortened id, the account count with singular or
 * plural, the local last-seen date and any names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace MibeNix.Contracts.Companies;

public sealed class Botgeraet
{
    public string Kennung { get; init; } = "";
    public int Konten { get; init; }
    public DateTime Zuerst { get; init; }
    public DateTime Zuletzt { get; init; }
    public IReadOnlyList<string> Namen { get; init; } = [];

    /// <summary>
    /// At most the first 8 characters of the id are shown.
    /// </summary>
    public string Kurz => Kennung.Length <= 8 ? Kennung : Kennung[..8];

    /// <summary>
    /// True from three accounts on.
    /// </summary>
    public bool Mehrfach => Konten >= 3;

    public string Zeile
    {
        get
        {
            var zuletzt = DateTime.SpecifyKind(Zuletzt, DateTimeKind.Utc).ToLocalTime();
            var faelle = Konten == 1 ? "1 Konto" : Konten + " Konten";
            var namen = Namen.Count > 0 ? " · " + string.Join(", ", Namen) : "";
            return $"Gerät {Kurz} · {faelle} · zuletzt {zuletzt:dd.MM.yyyy}" + namen;
        }
    }
}
