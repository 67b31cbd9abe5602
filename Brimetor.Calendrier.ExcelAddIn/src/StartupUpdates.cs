using Serilog;

namespace Brimetor.Calendrier.ExcelAddIn;

internal static class StartupUpdates
{
    /// <summary>
    /// Runs the silent startup update checks: software and school holidays data. Fully off the
    /// Excel thread, never raises, and honours the enterprise policies. A network failure leaves
    /// the installed copies untouched.
    /// </summary>
    public static void Start()
    {
        // Policies are read once at startup; changing them takes effect on the next start.
        var checkSoftware = !UpdatePolicy.IsSoftwareUpdateDisabled();
        var updateData = !UpdatePolicy.IsDataUpdateDisabled();

        if (!checkSoftware)
        {
            Log.Information("Software update check disabled by policy");
        }

        if (!updateData)
        {
            Log.Information("School holidays data update disabled by policy");
        }

        // With both checks disabled no background task is started at all.
        if (!checkSoftware && !updateData)
        {
            return;
        }

        // The task is discarded: both callees catch their own exceptions, and the software check
        // runs before the data update, one after the other.
        _ = Task.Run(async () =>
        {
            if (checkSoftware)
            {
                await SoftwareUpdateChecker.CheckAsync();
            }

            if (updateData)
            {
                await VacancesUpdater.UpdateAsync();
            }
        });
    }
}
