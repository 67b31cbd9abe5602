namespace Brimetor.Calendrier.Data;

/// <summary>School holiday zones, named as in the Zone column of the VacancesPeriodes table.</summary>
public enum ZoneVacances
{
    A,
    B,
    C,
    Corse,
    Guadeloupe,
    Guyane,
    Martinique,
    Mayotte,
    Reunion,
}
