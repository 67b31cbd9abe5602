/*
 * Holds the schema and seed data of settings.db as an ordered array of SQL scripts that
 * SettingsDatabase.Initialize applies by position. Entry i takes a database from user_version i to
 * i + 1, so a fresh file (version 0) runs both entries and one at version 1 runs only the second.
 * Each entry is executed as a single command in its own transaction, so all its statements and the
 * version bump commit together or not at all. New migrations must be appended, because an edited
 * entry is never rerun on a database whose version is already past it.
 */
namespace Brimetor.Calendrier.Data;

/// <summary>
/// The numbered settings.db migrations, versioned by the <c>user_version</c> header
/// field (= number of applied migrations).
/// Version 1 creates the national public holiday rules; version 2 creates the school
/// holiday periods and the date range of their calendar.
/// </summary>
internal static class Migrations
{
    /// <summary>
    /// JourFerieRegles rows hold either Mois and Jour with a null DecalagePaques, or only
    /// DecalagePaques, and the optional AnneeDebut and AnneeFin must be ordered when both are set,
    /// so 'Victoire 1945' appears twice with the ranges 1953–1959 and 1982 onward. Dates are stored
    /// as yyyy-MM-dd text, whose text order matches date order ('2025-12-20' &lt; '2026-01-05'),
    /// which is what makes the Debut &lt; Reprise and DateMin &lt;= DateMax checks hold. GLOB
    /// checks only the digit layout, and each Zone value must be a ZoneVacances name for Enum.Parse
    /// in VacancesCalendrierRepository; CHECK (Id = 1) limits VacancesCalendrier to one row.
    /// </summary>
    public static readonly string[] All =
    [
        """
        CREATE TABLE JourFerieRegles (
            Id INTEGER PRIMARY KEY,
            Nom TEXT NOT NULL,
            Mois INTEGER CHECK (Mois BETWEEN 1 AND 12),
            Jour INTEGER CHECK (Jour BETWEEN 1 AND 31),
            DecalagePaques INTEGER,
            AnneeDebut INTEGER,
            AnneeFin INTEGER,
            CHECK ((Mois IS NOT NULL AND Jour IS NOT NULL AND DecalagePaques IS NULL)
                OR (Mois IS NULL AND Jour IS NULL AND DecalagePaques IS NOT NULL)),
            CHECK (AnneeDebut IS NULL OR AnneeFin IS NULL OR AnneeDebut <= AnneeFin)
        );

        INSERT INTO JourFerieRegles (Nom, Mois, Jour, DecalagePaques, AnneeDebut, AnneeFin) VALUES
            ('Jour de l''an', 1, 1, NULL, NULL, NULL),
            ('Lundi de Pâques', NULL, NULL, 1, NULL, NULL),
            ('Fête du travail', 5, 1, NULL, NULL, NULL),
            ('Victoire 1945', 5, 8, NULL, 1953, 1959),
            ('Victoire 1945', 5, 8, NULL, 1982, NULL),
            ('Ascension', NULL, NULL, 39, NULL, NULL),
            ('Lundi de Pentecôte', NULL, NULL, 50, 1886, NULL),
            ('Fête nationale', 7, 14, NULL, 1880, NULL),
            ('Assomption', 8, 15, NULL, NULL, NULL),
            ('Toussaint', 11, 1, NULL, NULL, NULL),
            ('Armistice 1918', 11, 11, NULL, 1922, NULL),
            ('Noël', 12, 25, NULL, NULL, NULL);
        """,
        """
        CREATE TABLE VacancesPeriodes (
            Id INTEGER PRIMARY KEY,
            Zone TEXT NOT NULL CHECK (Zone IN ('A', 'B', 'C', 'Corse', 'Guadeloupe', 'Guyane', 'Martinique', 'Mayotte', 'Reunion')),
            Nom TEXT NOT NULL,
            Debut TEXT NOT NULL CHECK (Debut GLOB '[0-9][0-9][0-9][0-9]-[0-9][0-9]-[0-9][0-9]'),
            Reprise TEXT NOT NULL CHECK (Reprise GLOB '[0-9][0-9][0-9][0-9]-[0-9][0-9]-[0-9][0-9]'),
            CHECK (Debut < Reprise)
        );

        CREATE TABLE VacancesCalendrier (
            Id INTEGER PRIMARY KEY CHECK (Id = 1),
            DateMin TEXT NOT NULL CHECK (DateMin GLOB '[0-9][0-9][0-9][0-9]-[0-9][0-9]-[0-9][0-9]'),
            DateMax TEXT NOT NULL CHECK (DateMax GLOB '[0-9][0-9][0-9][0-9]-[0-9][0-9]-[0-9][0-9]'),
            CHECK (DateMin <= DateMax)
        );

        INSERT INTO VacancesCalendrier (Id, DateMin, DateMax) VALUES (1, '2025-09-02', '2027-06-30');

        INSERT INTO VacancesPeriodes (Zone, Nom, Debut, Reprise) VALUES
            ('A', 'Toussaint', '2025-10-18', '2025-11-03'),
            ('A', 'Noël', '2025-12-20', '2026-01-05'),
            ('A', 'Hiver', '2026-02-07', '2026-02-23'),
            ('A', 'Printemps', '2026-04-04', '2026-04-20'),
            ('A', 'Été', '2026-07-04', '2026-09-01'),
            ('A', 'Toussaint', '2026-10-17', '2026-11-02'),
            ('A', 'Noël', '2026-12-19', '2027-01-04'),
            ('A', 'Hiver', '2027-02-13', '2027-03-01'),
            ('A', 'Printemps', '2027-04-10', '2027-04-26'),
            ('B', 'Toussaint', '2025-10-18', '2025-11-03'),
            ('B', 'Noël', '2025-12-20', '2026-01-05'),
            ('B', 'Hiver', '2026-02-14', '2026-03-02'),
            ('B', 'Printemps', '2026-04-11', '2026-04-27'),
            ('B', 'Été', '2026-07-04', '2026-09-01'),
            ('B', 'Toussaint', '2026-10-17', '2026-11-02'),
            ('B', 'Noël', '2026-12-19', '2027-01-04'),
            ('B', 'Hiver', '2027-02-20', '2027-03-08'),
            ('B', 'Printemps', '2027-04-17', '2027-05-03'),
            ('C', 'Toussaint', '2025-10-18', '2025-11-03'),
            ('C', 'Noël', '2025-12-20', '2026-01-05'),
            ('C', 'Hiver', '2026-02-21', '2026-03-09'),
            ('C', 'Printemps', '2026-04-18', '2026-05-04'),
            ('C', 'Été', '2026-07-04', '2026-09-01'),
            ('C', 'Toussaint', '2026-10-17', '2026-11-02'),
            ('C', 'Noël', '2026-12-19', '2027-01-04'),
            ('C', 'Hiver', '2027-02-06', '2027-02-22'),
            ('C', 'Printemps', '2027-04-03', '2027-04-19'),
            ('Corse', 'Toussaint', '2025-10-18', '2025-11-03'),
            ('Corse', 'Noël', '2025-12-20', '2026-01-05'),
            ('Corse', 'Hiver', '2026-02-14', '2026-03-02'),
            ('Corse', 'Printemps', '2026-04-11', '2026-04-27'),
            ('Corse', 'Été', '2026-07-04', '2026-09-03'),
            ('Corse', 'Toussaint', '2026-10-17', '2026-11-02'),
            ('Corse', 'Noël', '2026-12-19', '2027-01-04'),
            ('Corse', 'Hiver', '2027-02-13', '2027-03-01'),
            ('Corse', 'Printemps', '2027-04-10', '2027-04-26'),
            ('Guadeloupe', 'Toussaint', '2025-10-18', '2025-11-03'),
            ('Guadeloupe', 'Noël', '2025-12-20', '2026-01-05'),
            ('Guadeloupe', 'Carnaval', '2026-02-07', '2026-02-23'),
            ('Guadeloupe', 'Pâques', '2026-04-02', '2026-04-20'),
            ('Guadeloupe', 'Été', '2026-07-04', '2026-09-01'),
            ('Guadeloupe', 'Toussaint', '2026-10-17', '2026-11-03'),
            ('Guadeloupe', 'Noël', '2026-12-19', '2027-01-04'),
            ('Guadeloupe', 'Carnaval', '2027-02-06', '2027-02-22'),
            ('Guadeloupe', 'Pâques', '2027-03-25', '2027-04-12'),
            ('Guyane', 'Toussaint', '2025-10-18', '2025-11-03'),
            ('Guyane', 'Noël', '2025-12-20', '2026-01-05'),
            ('Guyane', 'Carnaval', '2026-02-07', '2026-02-23'),
            ('Guyane', 'Pâques', '2026-04-01', '2026-04-16'),
            ('Guyane', 'Été', '2026-07-04', '2026-09-01'),
            ('Guyane', 'Toussaint', '2026-10-17', '2026-11-03'),
            ('Guyane', 'Noël', '2026-12-19', '2027-01-04'),
            ('Guyane', 'Carnaval', '2027-02-06', '2027-02-18'),
            ('Guyane', 'Pâques', '2027-03-25', '2027-04-12'),
            ('Martinique', 'Toussaint', '2025-10-18', '2025-11-03'),
            ('Martinique', 'Noël', '2025-12-20', '2026-01-05'),
            ('Martinique', 'Carnaval', '2026-02-07', '2026-02-23'),
            ('Martinique', 'Pâques', '2026-04-02', '2026-04-20'),
            ('Martinique', 'Été', '2026-07-04', '2026-09-01'),
            ('Martinique', 'Toussaint', '2026-10-20', '2026-11-03'),
            ('Martinique', 'Noël', '2026-12-19', '2027-01-04'),
            ('Martinique', 'Carnaval', '2027-02-06', '2027-02-22'),
            ('Martinique', 'Pâques', '2027-03-24', '2027-04-01'),
            ('Mayotte', 'Toussaint', '2025-10-11', '2025-10-27'),
            ('Mayotte', 'Noël', '2025-12-13', '2026-01-12'),
            ('Mayotte', 'Carnaval', '2026-02-28', '2026-03-09'),
            ('Mayotte', 'Printemps', '2026-04-30', '2026-05-18'),
            ('Mayotte', 'Été', '2026-07-04', '2026-08-24'),
            ('Mayotte', 'Toussaint', '2026-10-10', '2026-10-26'),
            ('Mayotte', 'Noël', '2026-12-12', '2027-01-11'),
            ('Mayotte', 'Carnaval', '2027-02-20', '2027-03-08'),
            ('Mayotte', 'Printemps', '2027-04-30', '2027-05-18'),
            ('Reunion', 'Toussaint', '2025-10-11', '2025-10-27'),
            ('Reunion', 'Été austral', '2025-12-19', '2026-01-21'),
            ('Reunion', 'Après 3ème période', '2026-02-28', '2026-03-16'),
            ('Reunion', 'Après 4ème période', '2026-05-02', '2026-05-18'),
            ('Reunion', 'Hiver austral', '2026-07-04', '2026-08-18'),
            ('Reunion', 'Toussaint', '2026-10-10', '2026-10-26'),
            ('Reunion', 'Été austral', '2026-12-19', '2027-02-01'),
            ('Reunion', 'Après 3ème période', '2027-03-16', '2027-03-30'),
            ('Reunion', 'Après 4ème période', '2027-05-05', '2027-05-19');
        """,
    ];
}
