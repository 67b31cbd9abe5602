using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Brimetor.Calendrier.Data;

public sealed class SettingsDatabase
{
    public const string FileName = "settings.db";

    private readonly string _connectionString;
    private readonly IReadOnlyList<string> _migrations;

    public SettingsDatabase(string filePath)
        : this(filePath, Migrations.All)
    {
    }

    /// <summary>
    /// The public constructor passes Migrations.All; this one takes any ordered list, whose count
    /// is the version the code considers current.
    /// </summary>
    internal SettingsDatabase(string filePath, IReadOnlyList<string> migrations)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("The database path is required.", nameof(filePath));
        }

        FilePath = filePath;
        _migrations = migrations;
        // ReadWriteCreate creates the file on first open if it is absent; foreign keys are
        // switched on for every connection.
        _connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = filePath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            ForeignKeys = true,
        }.ToString();
    }

    public string FilePath { get; }

    /// <summary>
    /// The connection is returned already open, and the caller owns and must dispose it.
    /// </summary>
    public SqliteConnection OpenConnection()
    {
        var connection = new SqliteConnection(_connectionString);
        connection.Open();
        return connection;
    }

    /// <summary>
    /// Creates the database file if needed and applies the pending migrations,
    /// each in its own transaction together with its <c>user_version</c> update.
    /// </summary>
    public void Initialize()
    {
        // SQLite can create a missing file but not its missing folders; GetDirectoryName yields
        // null or empty for a root path, hence the check.
        var directory = Path.GetDirectoryName(Path.GetFullPath(FilePath));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        using var connection = OpenConnection();
        var version = GetVersion(connection);

        // A file at version 3 with two known migrations was written by a newer schema, so it is
        // refused instead of being used.
        if (version > _migrations.Count)
        {
            throw new InvalidOperationException(
                $"Database '{FilePath}' is at version {version}, which is newer than the version known by the application ({_migrations.Count}).");
        }

        // With version 1 and two migrations, only index 1 runs and user_version becomes 2; at
        // version 2 the loop does nothing.
        for (var index = version; index < _migrations.Count; index++)
        {
            using var transaction = connection.BeginTransaction();

            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = _migrations[index];
                command.ExecuteNonQuery();
            }

            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = $"PRAGMA user_version = {index + 1}";
                command.ExecuteNonQuery();
            }

            transaction.Commit();
        }
    }

    public int GetVersion()
    {
        using var connection = OpenConnection();
        return GetVersion(connection);
    }

    private static int GetVersion(SqliteConnection connection)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "PRAGMA user_version";
        // ExecuteScalar yields a 64-bit integer here; a new file reports 0.
        return Convert.ToInt32(command.ExecuteScalar());
    }
}
