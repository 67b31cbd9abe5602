/*
 * Creates a settings database in a fresh temporary folder for each test. It checks the schema
 * version, the repositories against the JSON data shipped with the library, and the example
 * program that builds a database.
 */
using Brimetor.Calendrier.Data;
using Xunit;

namespace Brimetor.Tests;

public sealed class SettingsDatabaseTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    /// <summary>
    /// Each access makes a new SettingsDatabase, always on the same file.
    /// </summary>
    private SettingsDatabase Database => new(Path.Combine(_folder, "settings.db"));

    public void Dispose()
    {
        // Pooled SQLite connections can keep the file open, so the pools are cleared before the
        // folder is deleted.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void InitializeMigratesANewFileToVersion2AndASecondCallDoesNothing()
    {
        Database.Initialize();
        Assert.Equal(2, Database.GetVersion());

        Database.Initialize();
        Assert.Equal(2, Database.GetVersion());
        Assert.Equal(12, new JourFerieRegleRepository(Database).GetAll().Count);
    }

    [Fact]
    public void AFileFromANewerVersionIsRefused()
    {
        Database.Initialize();
        // Raising user_version past 2 makes the file look newer than this code.
        Execute("PRAGMA user_version = 3");

        Assert.Contains("version 3", Assert.Throws<InvalidOperationException>(Database.Initialize).Message);
    }

    [Fact]
    public void RepositoriesReadTheSameDataAsTheShippedFiles()
    {
        Database.Initialize();

        Assert.Equal(JoursFeriesRegles.LoadEmbedded(), new JourFerieRegleRepository(Database).GetAll());
        // absent.json is never found, so Load falls back to the shipped data.
        var shipped = new VacancesStore("absent.json").Load().Donnees.Zones;
        var table = new VacancesCalendrierRepository(Database).Get().Zones;
        Assert.Equal(shipped.Select(z => (z.Zone, z.DateMin, z.DateMax)), table.Select(z => (z.Zone, z.DateMin, z.DateMax)));
        Assert.Equal(shipped.SelectMany(z => z.Periodes), table.SelectMany(z => z.Periodes));
    }

    [Fact]
    public void AMissingDateRangeIsReported()
    {
        Database.Initialize();
        // With no rows left, Get has no coverage range and throws.
        Execute("DELETE FROM VacancesCalendrier");

        Assert.Throws<InvalidOperationException>(() => new VacancesCalendrierRepository(Database).Get());
    }

    [Fact]
    public void TheExamplePrintsTheHolidaysFromTheDatabaseThatItCreates()
    {
        // The path is quoted because the temporary folder name may contain spaces. It is followed
        // by a year, a date and a zone.
        var (exitCode, output, _) = MonoProcess.Run($"BrimetorCalendrier.Example.exe \"{Database.FilePath}\" 2026 2026-02-10 A");

        Assert.Equal(0, exitCode);
        Assert.Contains("version 2", output);
        Assert.Contains("2026-05-25 Lundi de Pentecôte", output);
        Assert.Contains("Vacances zone A le 2026-02-10 : Hiver", output);
    }

    private void Execute(string sql)
    {
        using var connection = Database.OpenConnection();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }
}
