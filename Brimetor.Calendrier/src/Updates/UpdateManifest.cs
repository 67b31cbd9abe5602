using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brimetor.Calendrier.Updates;

/// <summary>Manifeste de mise à jour, contrôlé par le serveur.</summary>
public sealed class UpdateManifest
{
    private const string TrustedDomain = "mises-a-jour.example";

    private UpdateManifest(Version version, Uri downloadUrl)
    {
        Version = version;
        DownloadUrl = downloadUrl;
    }

    public Version Version { get; }
    public Uri DownloadUrl { get; }

    /// <summary>True si le manifeste annonce une version plus récente que la version installée.</summary>
    public bool IsNewerThan(Version current)
    {
        return Version > Normalize(current);
    }

    /// <summary>Analyse et valide un manifeste JSON. Retourne false si invalide ou hors domaine de confiance.</summary>
    public static bool TryParse(string json, out UpdateManifest manifest)
    {
        // On every false return, manifest is left as null despite the non-nullable type. Callers
        // must check the result first.
        manifest = null!;
        try
        {
            // Only JsonException is caught below. Any other exception from deserializing
            // propagates to the caller.
            var dto = JsonSerializer.Deserialize<ManifestDto>(json);
            if (dto is null
                || !Version.TryParse(dto.Version, out var version)
                || !Uri.TryCreate(dto.DownloadUrl, UriKind.Absolute, out var uri)
                || !IsTrusted(uri))
            {
                return false;
            }
            // Kept with a build number, so a "1.1" manifest still shows as major.minor.build.
            manifest = new UpdateManifest(Normalize(version), uri);
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Accepts only HTTPS, and only the exact domain or one of its subdomains. The leading dot in
    /// the suffix check rejects a host that merely ends with the same letters, such as
    /// "xmises-a-jour.example".
    /// </summary>
    private static bool IsTrusted(Uri url)
        => url.Scheme == Uri.UriSchemeHttps
           && (url.Host == TrustedDomain || url.Host.EndsWith("." + TrustedDomain, StringComparison.Ordinal));

    /// <summary>Version.Build vaut -1 si non défini ; on normalise pour comparer correctement.</summary>
    private static Version Normalize(Version version)
        => new Version(version.Major, version.Minor, Math.Max(version.Build, 0));

    private sealed record ManifestDto(
        [property: JsonPropertyName("version")] string Version,
        [property: JsonPropertyName("downloadUrl")] string DownloadUrl);
}
