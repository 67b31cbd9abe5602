using System.IO;

namespace Brimetor.Calendrier.Data;

/// <summary>
/// What a load gives: the dataset, its origin ("cache" for the downloaded copy, "embedded" for the
/// data shipped with the library) and a warning when a downloaded copy had to be set aside.
/// </summary>
public sealed record VacancesChargement(VacancesDonnees Donnees, string Origine, string? Avertissement);

/// <summary>
/// The per-user copy of the downloaded school holidays dataset, beside the one shipped as the
/// embedded resource vacances.json. The copy with the higher revision is the one in use.
/// </summary>
public sealed class VacancesStore
{
    private const string ResourceName = "vacances.json";

    private readonly string _filePath;
    private readonly object _saveLock = new();

    public VacancesStore(string filePath)
    {
        _filePath = filePath;
    }

    /// <summary>
    /// The downloaded copy when it is valid and newer than the shipped data, else the shipped data;
    /// a copy that can't be read or parsed is reported in Avertissement.
    /// </summary>
    public VacancesChargement Load()
    {
        var embarquees = LoadEmbedded();
        if (!File.Exists(_filePath))
        {
            return new VacancesChargement(embarquees, "embedded", null);
        }

        string? error;
        try
        {
            if (VacancesDonnees.TryParse(File.ReadAllText(_filePath), out var telechargees, out error))
            {
                return telechargees.Revision > embarquees.Revision
                    ? new VacancesChargement(telechargees, "cache", null)
                    : new VacancesChargement(embarquees, "embedded", null);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            error = ex.Message;
        }

        return new VacancesChargement(
            embarquees,
            "embedded",
            $"Fichier de vacances scolaires '{_filePath}' ignoré : {error}");
    }

    /// <summary>
    /// Writes json to the store only when its revision is newer than the installed one. The old
    /// file is replaced only once the new one is fully written.
    /// </summary>
    public bool SaveIfNewer(string json, VacancesDonnees donnees)
    {
        lock (_saveLock)
        {
            if (donnees.Revision <= Load().Donnees.Revision)
            {
                return false;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_filePath))!);
            var temporaire = _filePath + ".tmp";
            File.WriteAllText(temporaire, json);
            if (File.Exists(_filePath))
            {
                File.Replace(temporaire, _filePath, null);
            }
            else
            {
                File.Move(temporaire, _filePath);
            }

            return true;
        }
    }

    private static VacancesDonnees LoadEmbedded()
    {
        using var stream = typeof(VacancesStore).Assembly.GetManifestResourceStream(ResourceName)
                           ?? throw new InvalidOperationException("Ressource vacances.json introuvable.");
        using var reader = new StreamReader(stream);
        return VacancesDonnees.TryParse(reader.ReadToEnd(), out var donnees, out var error)
            ? donnees
            : throw new InvalidOperationException("Ressource vacances.json invalide : " + error);
    }
}
