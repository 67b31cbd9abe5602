using Brimetor.Calendrier.Data;

namespace Brimetor.Calendrier;

/// <summary>A date outside the range that a zone's school holiday data covers.</summary>
public sealed class DateHorsCouvertureException : ArgumentOutOfRangeException
{
    public DateHorsCouvertureException(ZoneVacances zone, DateOnly dateMin, DateOnly dateMax)
        : base("date", $"La date est hors de la période couverte pour la zone {zone} (du {dateMin} au {dateMax}).")
    {
        Zone = zone;
        DateMin = dateMin;
        DateMax = dateMax;
    }

    public ZoneVacances Zone { get; }
    public DateOnly DateMin { get; }
    public DateOnly DateMax { get; }
}
