/*
 * Reads every row of the JourFerieRegles table created by the first migration into JourFerieRegle
 * records, in Id order, which is the order the rows were inserted, through a connection it opens
 * and closes itself on each call.
 */
using System.Collections.Generic;

namespace Brimetor.Calendrier.Data;

public sealed class JourFerieRegleRepository
{
    private readonly SettingsDatabase _database;

    public JourFerieRegleRepository(SettingsDatabase database)
    {
        _database = database;
    }

    public IReadOnlyList<JourFerieRegle> GetAll()
    {
        using var connection = _database.OpenConnection();

        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Nom, Mois, Jour, DecalagePaques, AnneeDebut, AnneeFin FROM JourFerieRegles ORDER BY Id";

        var result = new List<JourFerieRegle>();
        using var reader = command.ExecuteReader();

        while (reader.Read())
        {
            // Reader indexes follow the SELECT column order; nullable columns come back as null
            // ints, while Nom is NOT NULL in the schema and is read without a check.
            result.Add(new JourFerieRegle(
                reader.GetString(0),
                reader.IsDBNull(1) ? null : reader.GetInt32(1),
                reader.IsDBNull(2) ? null : reader.GetInt32(2),
                reader.IsDBNull(3) ? null : reader.GetInt32(3),
                reader.IsDBNull(4) ? null : reader.GetInt32(4),
                reader.IsDBNull(5) ? null : reader.GetInt32(5)));
        }

        return result;
    }
}
