/*
 * Sealed records carrying an identity token with an optional nonce, plus a record holding one
 * boolean status.
 */
using System.Text.Json;

namespace MibeNix.Contracts.Companies
{
    public sealed record Appleverknuepfwunsch(string IdentityToken, string? Nonce = null);
    public sealed record Appleanmeldewunsch(string IdentityToken, string Geraet, bool Apple = true, string? Nonce=null);
    public sealed record Applestand(bool Verknuepft);
    
}
