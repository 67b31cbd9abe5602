using Brimetor.Calendrier.Data;

namespace Brimetor.Calendrier;

/// <summary>Answers school holiday questions for a zone from the loaded calendar.</summary>
public static class VacancesScolairesHelper
{
    private const string ZonesAcceptees = "A, B, C, Corse, Guadeloupe, Guyane, Martinique, Mayotte, Réunion";

    /// <summary>A zone as the worksheet functions take it: any case, surrounding spaces, Réunion with or without its accent.</summary>
    public static ZoneVacances ParseZone(string zone)
    {
        var nom = zone?.Trim();
        if (string.Equals(nom, "Réunion", StringComparison.OrdinalIgnoreCase))
        {
            return ZoneVacances.Reunion;
        }

        // Names only: Enum.TryParse would also take numbers and comma lists.
        foreach (ZoneVacances candidate in Enum.GetValues(typeof(ZoneVacances)))
        {
            if (string.Equals(nom, candidate.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return candidate;
            }
        }

        throw new ArgumentException($"Zone inconnue : '{zone}'. Zones acceptées : {ZonesAcceptees}.", nameof(zone));
    }

    public static bool EstJourVacances(DateTime date, ZoneVacances zone, VacancesCalendrier? calendrier) =>
        GetNomVacances(date, zone, calendrier) is not null;

    /// <summary>
    /// The name of the period holding the day (Debut &lt;= day &lt; Reprise), or null between periods.
    /// A day outside the zone's coverage throws <see cref="DateHorsCouvertureException"/>.
    /// </summary>
    public static string? GetNomVacances(DateTime date, ZoneVacances zone, VacancesCalendrier? calendrier)
    {
        if (calendrier is null)
        {
            throw new InvalidOperationException("Le calendrier des vacances scolaires n'est pas chargé.");
        }

        var donnees = calendrier.Zones.FirstOrDefault(z => z.Zone == zone)
                      ?? throw new InvalidOperationException($"Le calendrier des vacances scolaires n'a pas de données pour la zone {zone}.");
        var jour = DateOnly.FromDateTime(date);
        if (jour < donnees.DateMin || jour > donnees.DateMax)
        {
            throw new DateHorsCouvertureException(zone, donnees.DateMin, donnees.DateMax);
        }

        return donnees.Periodes.FirstOrDefault(p => p.Debut <= jour && jour < p.Reprise)?.Nom;
    }
}
