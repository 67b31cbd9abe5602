using Brimetor.Calendrier.Data;

namespace Brimetor.Calendrier;

/// <summary>A public holiday of a given year.</summary>
public sealed record JourFerie(DateTime Date, string Nom);

/// <summary>
/// Computes the public holidays of a year from the rules in force that year: a fixed month and
/// day, or an offset from Easter Sunday in the Gregorian calendar.
/// </summary>
public static class JoursFeriesHelper
{
    /// <summary>The Gregorian computus holds from 1583, the first full year of that calendar.</summary>
    private const int AnneeMin = 1583;
    private const int AnneeMax = 9999;

    /// <summary>The holidays of the year in date order; two on one day keep their rule order.</summary>
    public static IReadOnlyList<JourFerie> GetJoursFeries(int annee, IReadOnlyList<JourFerieRegle> regles)
    {
        if (annee is < AnneeMin or > AnneeMax)
        {
            throw new ArgumentOutOfRangeException(nameof(annee), annee, $"L'année doit être comprise entre {AnneeMin} et {AnneeMax}.");
        }

        var paques = GetPaques(annee);
        var jours = new List<JourFerie>();
        foreach (var regle in regles)
        {
            if (annee < regle.AnneeDebut || annee > regle.AnneeFin)
            {
                continue;
            }

            if (regle.DecalagePaques is { } decalage)
            {
                jours.Add(new JourFerie(paques.AddDays(decalage), regle.Nom));
            }
            // A fixed date that the year lacks, such as 29 February, has no holiday that year.
            else if (regle.Jour <= DateTime.DaysInMonth(annee, regle.Mois!.Value))
            {
                jours.Add(new JourFerie(new DateTime(annee, regle.Mois.Value, regle.Jour.Value), regle.Nom));
            }
        }

        return jours.OrderBy(j => j.Date).ToList();
    }

    public static bool EstJourFerie(DateTime date, IReadOnlyList<JourFerieRegle> regles) =>
        GetNomJourFerie(date, regles) is not null;

    /// <summary>The name of the holiday on that day, or null; the first in rule order if two fall on it.</summary>
    public static string? GetNomJourFerie(DateTime date, IReadOnlyList<JourFerieRegle> regles) =>
        GetJoursFeries(date.Year, regles).FirstOrDefault(j => j.Date == date.Date)?.Nom;

    /// <summary>Easter Sunday by the anonymous Gregorian algorithm (Meeus/Jones/Butcher).</summary>
    private static DateTime GetPaques(int annee)
    {
        var a = annee % 19;
        var b = annee / 100;
        var c = annee % 100;
        var d = b / 4;
        var e = b % 4;
        var f = (b + 8) / 25;
        var g = (b - f + 1) / 3;
        var h = ((19 * a) + b - d - g + 15) % 30;
        var i = c / 4;
        var k = c % 4;
        var l = (32 + (2 * e) + (2 * i) - h - k) % 7;
        var m = (a + (11 * h) + (22 * l)) / 451;
        var mois = (h + l - (7 * m) + 114) / 31;
        var jour = ((h + l - (7 * m) + 114) % 31) + 1;
        return new DateTime(annee, mois, jour);
    }
}
