using Brimetor.Calendrier.Data;
using ExcelDna.Integration;
using ExcelDna.IntelliSense;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;

namespace Brimetor.Calendrier.ExcelAddIn;

/// <summary>
/// Add-in entry point: initializes logging, loads the public holiday rules and the
/// school holiday calendar, installs IntelliSense and starts the startup update checks.
/// </summary>
public sealed class AddIn : IExcelAddIn
{
    private const string BaseFolderName = "Calendrier.ExcelAddIn";

    public void AutoOpen()
    {
        var baseDataPath = GetApplicationDataPath();
        // Logging starts before anything else so that failures while loading data are recorded
        // too.
        Logging.Initialize(GetLogFolderPath(baseDataPath));

        try
        {
            // The rules come from embedded data, so this step needs no file on disk.
            JourFerieRegles = JoursFeriesRegles.LoadEmbedded();
            Log.Information("Loaded {Count} public holiday rules", JourFerieRegles.Count);

            VacancesStore = new VacancesStore(Path.Combine(baseDataPath, "vacances.json"));
            // The load result is kept so its origin and any warning remain available for the rest
            // of the session.
            var chargement = VacancesStore.Load();
            VacancesChargement = chargement;
            if (chargement.Avertissement is not null)
            {
                Log.Warning("{Warning}", chargement.Avertissement);
            }

            // Functions read this calendar; it stays null if loading fails before this point.
            VacancesCalendrier = chargement.Donnees.ToCalendrier();
            Log.Information(
                "School holidays loaded from {Origin}: revision {Revision}, coverage {Coverage}",
                chargement.Origine,
                chargement.Donnees.Revision,
                chargement.Donnees.Resume());

            IntelliSenseServer.Install();
            // Update checks start only after data and IntelliSense are ready; any failure before
            // then skips them.
            StartupUpdates.Start();
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Add-in failed to start");
            // Rethrowing lets Excel-DNA report the failed load after the fatal entry has been
            // logged.
            throw;
        }
    }

    public void AutoClose()
    {
        IntelliSenseServer.Uninstall();

        Log.Information("Add-in closed");
        // Logging is closed last, so the "closed" entry is written before shutdown.
        Logging.Close();
    }

    private static string GetLogFolderPath(string baseDataPath) =>
        Path.Combine(baseDataPath, "logs");

    /// <summary>
    /// Per-user local data: %LOCALAPPDATA%\Brimetor\Calendrier.ExcelAddIn holds both vacances.json
    /// and the logs folder.
    /// </summary>
    private static string GetApplicationDataPath() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Brimetor",
        BaseFolderName);

    /// <summary>Local store for the school holiday data.</summary>
    public static VacancesStore? VacancesStore { get; private set; }

    /// <summary>Rules used for public holidays (France métropolitaine).</summary>
    public static IReadOnlyList<JourFerieRegle> JourFerieRegles { get; private set; } = Array.Empty<JourFerieRegle>();

    /// <summary>Calendar used for school holidays.</summary>
    public static VacancesCalendrier? VacancesCalendrier { get; private set; }

    /// <summary>Result of loading the school holiday data in this session.</summary>
    public static VacancesChargement? VacancesChargement { get; private set; }
}
