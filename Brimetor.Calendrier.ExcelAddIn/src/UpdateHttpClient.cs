namespace Brimetor.Calendrier.ExcelAddIn;

/// <summary>
/// Shared HTTPS client for the silent background update checks. Automatic redirects are refused
/// as defence in depth: the update files are downloaded from their direct URLs only.
/// </summary>
internal static class UpdateHttpClient
{
    private static HttpClient CreateClient()
    {
        // A 3xx response is not followed, so GetStringAsync fails on a non-success status and the
        // check reports Failed.
        var handler = new HttpClientHandler
        {
            AllowAutoRedirect = false,
        };
        // A 5-second ceiling keeps a slow server from holding the background task; bodies over 64
        // KiB make the read throw.
        var client = new HttpClient(handler)
        {
            Timeout = TimeSpan.FromSeconds(5),
            MaxResponseContentBufferSize = 65_536,
        };
        var version = typeof(UpdateHttpClient).Assembly.GetName().Version!;
        // ToString(3) sends major.minor.build, for example 2.4.1 for version 2.4.1.0.
        client.DefaultRequestHeaders.UserAgent.ParseAdd($"Brimetor-Calendrier/{version.ToString(3)}");
        return client;
    }

    /// <summary>
    /// One shared client for every check reuses connections instead of creating a handler per
    /// request.
    /// </summary>
    public static readonly HttpClient Instance = CreateClient();
}
