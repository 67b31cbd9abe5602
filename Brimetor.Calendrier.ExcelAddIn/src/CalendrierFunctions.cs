/*
 * Exposes the add-in's calendar lookups as Excel worksheet functions that read the public holiday
 * rules and school holiday calendar held statically on AddIn. Every function goes through Run,
 * which logs a failure with the function name and arguments, then rethrows it. The school holiday
 * functions go through RunVacances first, which turns a date outside a zone's coverage into #N/A
 * plus a status bar warning instead of an error. The object return types let a function hand back
 * either a value or an Excel error.
 */
using ExcelDna.Integration;
using System;

namespace Brimetor.Calendrier.ExcelAddIn;

/// <summary>
/// Worksheet functions exposed by the add-in (prefixed JOUR_FERIE. / VACANCES.).
/// </summary>
public static class CalendrierFunctions
{
    [ExcelFunction(Category = "Calendrier", Name = "JOUR_FERIE.EST", Description = "Indique si la date est un jour férié en France métropolitaine")]
    public static bool EstJourFerie(
        [ExcelArgument(Description = "Date à tester")] DateTime date)
    {
        return Run("JOUR_FERIE.EST", () => JoursFeriesHelper.EstJourFerie(date, AddIn.JourFerieRegles), date);
    }

    [ExcelFunction(Category = "Calendrier", Name = "JOUR_FERIE.NOM", Description = "Renvoie le nom du jour férié (France métropolitaine), ou une chaîne vide si la date n'est pas fériée")]
    public static string NomJourFerie(
        [ExcelArgument(Description = "Date à tester")] DateTime date)
    {
        // A null name from the helper becomes an empty string, so a non-holiday date shows a blank
        // cell rather than an error.
        return Run("JOUR_FERIE.NOM", () => JoursFeriesHelper.GetNomJourFerie(date, AddIn.JourFerieRegles) ?? string.Empty, date);
    }

    [ExcelFunction(Category = "Calendrier", Name = "JOUR_FERIE.SI", Description = "Renvoie une valeur si la date est un jour férié (France métropolitaine), une autre sinon")]
    public static object SiJourFerie(
        [ExcelArgument(Description = "Date à tester")] DateTime date,
        [ExcelArgument(Description = "Valeur renvoyée si la date est un jour férié")] object valeurSiVrai,
        [ExcelArgument(Description = "Valeur renvoyée sinon (FAUX si omise)")] object valeurSiFaux)
    {
        var estFerie = Run("JOUR_FERIE.SI", () => JoursFeriesHelper.EstJourFerie(date, AddIn.JourFerieRegles), date);

        if (estFerie)
        {
            // Omitted optional arguments arrive as ExcelMissing, so the true branch defaults to
            // TRUE and the false branch to FALSE; =JOUR_FERIE.SI(date) then gives the same result
            // as JOUR_FERIE.EST.
            return valeurSiVrai is ExcelMissing ? true : valeurSiVrai;
        }

        return valeurSiFaux is ExcelMissing ? false : valeurSiFaux;
    }

    [ExcelFunction(Category = "Calendrier", Name = "VACANCES.EST_JOUR", Description = "Indique si la date est un jour de vacances scolaires pour la zone. Renvoie #N/A si la date est hors de la période couverte pour cette zone (voir la fenêtre Données)")]
    public static object EstJourVacances(
        [ExcelArgument(Description = "Date à tester")] DateTime date,
        [ExcelArgument(Description = "Zone : A, B, C, Corse, Guadeloupe, Guyane, Martinique, Mayotte ou Réunion")] string zone)
    {
        // ParseZone runs inside the lambda, so an unparseable zone is also logged by Run together
        // with the date and zone.
        return RunVacances("VACANCES.EST_JOUR", () => VacancesScolairesHelper.EstJourVacances(date, VacancesScolairesHelper.ParseZone(zone), AddIn.VacancesCalendrier), date, zone);
    }

    [ExcelFunction(Category = "Calendrier", Name = "VACANCES.NOM", Description = "Renvoie le nom des vacances scolaires de la zone, ou une chaîne vide si la date n'est pas en vacances. Renvoie #N/A si la date est hors de la période couverte pour cette zone (voir la fenêtre Données)")]
    public static object NomVacances(
        [ExcelArgument(Description = "Date à tester")] DateTime date,
        [ExcelArgument(Description = "Zone : A, B, C, Corse, Guadeloupe, Guyane, Martinique, Mayotte ou Réunion")] string zone)
    {
        return RunVacances("VACANCES.NOM", () => VacancesScolairesHelper.GetNomVacances(date, VacancesScolairesHelper.ParseZone(zone), AddIn.VacancesCalendrier) ?? string.Empty, date, zone);
    }

    /// <summary>Renvoie #N/A pour une date hors de la couverture de la zone plutôt qu'une erreur.</summary>
    private static object RunVacances<T>(string function, Func<T> compute, DateTime date, string zone)
    {
        // A DateHorsCouvertureException still passes through Run first, so it is logged before
        // being converted here; every other exception propagates unchanged.
        try
        {
            return Run(function, compute, date, zone);
        }
        catch (DateHorsCouvertureException ex)
        {
            // The key pairs the function name with the zone reported by the exception, while the
            // message quotes the zone as the user typed it.
            StatusBarWarning.ShowOnce(
                $"{function}|{ex.Zone}",
                $"{function} : la date {date:d} est hors de la période couverte pour la zone {zone} "
                + $"(du {ex.DateMin:d} au {ex.DateMax:d}) : résultat #N/A. Voir la fenêtre « Données » de l'onglet Brimetor.");

            // Returning an Excel error value is why this wrapper and its callers return object
            // rather than T.
            return ExcelError.ExcelErrorNA;
        }
    }

    /// <summary>Computes a function result, logging any <see cref="Exception" /> with its call arguments.</summary>
    private static T Run<T>(string function, Func<T> compute, params object[] arguments)
    {
        try
        {
            return compute();
        }
        catch (Exception ex)
        {
            Logging.LogFunctionFailure(function, ex, arguments);
            // A bare throw keeps the original stack trace after logging.
            throw;
        }
    }
}
