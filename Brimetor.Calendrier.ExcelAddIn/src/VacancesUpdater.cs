using Brimetor.Calendrier.Data;
using Serilog;

namespace Brimetor.Calendrier.ExcelAddIn;

/// <summary>
/// Downloads the published school holidays dataset and installs it into the per-user store. The
/// file is validated before it can replace an existing copy; the currently loaded in-memory
/// snapshot is never changed, so the dataset takes effect on the next add-in start.
/// </summary>
internal static class VacancesUpdater
{
    private const string DataUrl = "https://downloads.brimetor.example/data/vacances.json";

    /// <summary>
    /// Set only once new data has been saved, and never cleared while the add-in runs.
    /// </summary>
    private static volatile bool restartRequired;

    /// <summary>True once fresh data has been installed and Excel must be restarted to use it.</summary>
    public static bool RestartRequired => restartRequired;

    public static async Task<VacancesUpdateStatus> UpdateAsync()
    {
        try
        {
            var json = await UpdateHttpClient.Instance.GetStringAsync(DataUrl).ConfigureAwait(false);
            // The data is validated before anything touches the store, so invalid content never
            // replaces the installed copy.
            if (!VacancesDonnees.TryParse(json, out var donnees, out var error))
            {
                Log.Warning("School holidays update failed: invalid data from {Url}: {Error}", DataUrl, error);
                return VacancesUpdateStatus.Failed;
            }

            // The raw JSON that was validated is what gets stored; a false result means the
            // published revision is not newer than the installed one.
            if (!AddIn.VacancesStore!.SaveIfNewer(json, donnees))
            {
                Log.Information("School holidays update: already up to date (published revision {Revision})", donnees.Revision);
                return VacancesUpdateStatus.UpToDate;
            }

            // Set only after a successful save, so a failed write shows up as Failed, not as a
            // pending restart.
            restartRequired = true;
            Log.Information(
                "School holidays updated to revision {Revision} (coverage {Coverage}, {Count} periods); effective at next start",
                donnees.Revision,
                donnees.Resume(),
                donnees.Zones.Sum(z => z.Periodes.Count));
            return VacancesUpdateStatus.Updated;
        }
        catch (Exception exception)
        {
            Log.Warning("School holidays update failed: {ExceptionType}: {Message}", exception.GetType().Name, exception.Message);
            return VacancesUpdateStatus.Failed;
        }
    }
}

internal enum VacancesUpdateStatus
{
    Updated,
    UpToDate,
    Failed,
}

internal enum UpdateCheckStatus
{
    UpToDate,
    UpdateAvailable,
    Failed,
}
