using Brimetor.Calendrier.Updates;
using Serilog;

namespace Brimetor.Calendrier.ExcelAddIn;

/// <summary>
/// Fetches the software update manifest and, in the background, marks the ribbon button
/// when a newer version is published. Never raises: any failure is logged and reported as a
/// failed check, so at worst a legitimate update notice is lost.
/// </summary>
internal static class SoftwareUpdateChecker
{
    private const string ManifestUrl = "https://downloads.brimetor.example/software/calendrier-excel-addin/latest.json";

    /// <summary>
    /// True once a check has found the installed version to be the latest published one. A later
    /// check that finds a newer version clears it again.
    /// </summary>
    private static volatile bool knownUpToDate;

    /// <summary>The status-bar text shown when the installed version is already the latest.</summary>
    public static string GetUpToDateMessage(string? version = null) =>
        version is null
            ? "Vous utilisez déjà la dernière version."
            : $"Vous utilisez déjà la dernière version ({version}).";

    /// <summary>
    /// Read from any thread without locking; the volatile field means a reader sees the last value
    /// written by a completed check.
    /// </summary>
    public static bool IsKnownUpToDate => knownUpToDate;

    /// <summary>
    /// Any exception, including a timeout or a response over the client's 64 KiB buffer limit, ends
    /// as Failed instead of propagating.
    /// </summary>
    public static async Task<UpdateCheck> CheckAsync()
    {
        try
        {
            var json = await UpdateHttpClient.Instance.GetStringAsync(ManifestUrl).ConfigureAwait(false);
            if (!UpdateManifest.TryParse(json, out var manifest))
            {
                Log.Warning("Update check failed: invalid manifest from {Url}", ManifestUrl);
                return new UpdateCheck(UpdateCheckStatus.Failed, null);
            }

            // The running add-in assembly's version is the installed one; the manifest is compared
            // against it.
            var installed = typeof(SoftwareUpdateChecker).Assembly.GetName().Version!;
            if (!manifest.IsNewerThan(installed))
            {
                Log.Information("Update check: up to date (installed {Installed}, latest {Latest})", installed, manifest.Version);
                // Set before refreshing the ribbon so the refresh already sees the up-to-date
                // state.
                knownUpToDate = true;
                Ribbon.Refresh();
                return new UpdateCheck(UpdateCheckStatus.UpToDate, null);
            }

            Log.Information("Update check: version {Latest} available (installed {Installed})", manifest.Version, installed);
            // Cleared so a result from an earlier up-to-date check does not outlive the discovery
            // of a newer version.
            knownUpToDate = false;
            Ribbon.ShowUpdate(manifest);
            return new UpdateCheck(UpdateCheckStatus.UpdateAvailable, manifest);
        }
        catch (Exception exception)
        {
            // Only the exception type and message are logged, not the stack trace.
            Log.Warning("Update check failed: {ExceptionType}: {Message}", exception.GetType().Name, exception.Message);
            return new UpdateCheck(UpdateCheckStatus.Failed, null);
        }
    }
}
