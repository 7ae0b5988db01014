using System;
using System.Net;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;

namespace MibeNix.Services;

/// <summary>Webzugang mit Entpacken der Antworten, wo die Plattform es mitbringt.</summary>
public static class Webzugang
{
    /// <summary>Setzt den entpackenden Zugang als primären Handler.</summary>
    public static IHttpClientBuilder MitEntpacken(this IHttpClientBuilder bauer)
        => bauer.ConfigurePrimaryHttpMessageHandler(Zugang);

    /// <summary>Der Handler selbst, erreichbar auch ohne <c>Microsoft.Extensions.Http</c>.</summary>
    public static HttpClientHandler Zugang()
    {
        var handler = new HttpClientHandler();
        // Automatic decompression is only switched on outside Android and iOS. There the handler
        // keeps its default.
        if (!OperatingSystem.IsAndroid() && !OperatingSystem.IsIOS())
            handler.AutomaticDecompression
                = DecompressionMethods.GZip | DecompressionMethods.Deflate | DecompressionMethods.Brotli;
        return handler;
    }
}
