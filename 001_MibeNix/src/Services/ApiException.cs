using System;

namespace MibeNix.Services;

/// <summary>A typed API failure with its error <see cref="Code"/>.</summary>
public sealed class ApiException : Exception
{
    /// <summary>
    /// Code carries the typed error code. Message is what the onboarding screen shows.
    /// </summary>
    public ApiException(string code, string message) : base(message) => Code = code;
    public string Code { get; }
}
