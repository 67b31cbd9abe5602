/*
 * Builds the school holiday calendar from settings.db: first the date range from the single
 * VacancesCalendrier row, then every VacancesPeriodes row turned into a VacancesPeriode. Both
 * reads share one connection opened by Get and disposed when it returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brimetor.Calendrier.Data;

public sealed class VacancesCalendrierRepository
{
    private const string DateFormat = "yyyy-MM-dd";

    private readonly SettingsDatabase _database;

    public VacancesCalendrierRepository(SettingsDatabase database)
    {
        _database = database;
    }

    /// <summary>
    /// Loads the school holidays calendar. Throws <see cref="InvalidOperationException"/>
    /// when the date range row is missing, rather than fabricating a range.
    /// </summary>
    public VacancesCalendrier Get()
    {
        using var connection = _database.OpenConnection();
        // A missing range row makes this throw before any period is read.
        var (dateMin, dateMax) = ReadDateRange(connection);

        using var command = connection.CreateCommand();
        // Zone sorts by its stored text; Debut sorts by date because of its fixed yyyy-MM-dd
        // layout.
        command.CommandText = "SELECT Zone, Nom, Debut, Reprise FROM VacancesPeriodes ORDER BY Zone, Debut";

        var periodes = new List<VacancesPeriode>();
        using var reader = command.ExecuteReader();

        while (reader.Read())
        {
            // Enum.Parse throws when the stored zone is not a ZoneVacances name.
            periodes.Add(new VacancesPeriode(
                Enum.Parse<ZoneVacances>(reader.GetString(0)),
                reader.GetString(1),
                ParseDate(reader.GetString(2)),
                ParseDate(reader.GetString(3))));
        }

        return new VacancesCalendrier(dateMin, dateMax, periodes);
    }

    private static (DateOnly DateMin, DateOnly DateMax) ReadDateRange(
        Microsoft.Data.Sqlite.SqliteConnection connection)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT DateMin, DateMax FROM VacancesCalendrier WHERE Id = 1";

        using var reader = command.ExecuteReader();
        if (!reader.Read())
        {
            throw new InvalidOperationException(
                "La plage de dates du calendrier des vacances scolaires n'est pas renseignée (table VacancesCalendrier).");
        }

        return (ParseDate(reader.GetString(0)), ParseDate(reader.GetString(1)));
    }

    private static DateOnly ParseDate(string value)
    {
        // ParseExact throws FormatException on a value that fits the stored digit pattern but is
        // no real date, such as 2025-13-40.
        return DateOnly.ParseExact(value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }
}
