namespace Brimetor.Calendrier.Data;

/// <summary>
/// One school holiday period. Reprise is the day classes resume, so the holidays run from Debut
/// up to the day before Reprise.
/// </summary>
public sealed record VacancesPeriode(ZoneVacances Zone, string Nom, DateOnly Debut, DateOnly Reprise);

/// <summary>The periods of one zone and the range of dates that its data covers.</summary>
public sealed record VacancesZoneDonnees(
    ZoneVacances Zone,
    DateOnly DateMin,
    DateOnly DateMax,
    IReadOnlyList<VacancesPeriode> Periodes);

/// <summary>The school holidays calendar, with its coverage kept per zone.</summary>
public sealed class VacancesCalendrier
{
    /// <summary>One range for every zone, as the VacancesCalendrier table holds it.</summary>
    public VacancesCalendrier(DateOnly dateMin, DateOnly dateMax, IReadOnlyList<VacancesPeriode> periodes)
        : this(Enum.GetValues(typeof(ZoneVacances))
            .Cast<ZoneVacances>()
            .Select(zone => new VacancesZoneDonnees(zone, dateMin, dateMax, periodes.Where(p => p.Zone == zone).ToList()))
            .ToList())
    {
    }

    public VacancesCalendrier(IReadOnlyList<VacancesZoneDonnees> zones)
    {
        Zones = zones;
    }

    public IReadOnlyList<VacancesZoneDonnees> Zones { get; }
}
