using System.Globalization;
using Brimetor.Calendrier;
using Brimetor.Calendrier.Data;

// Creates or opens a settings.db, migrates it, then reads the public holidays of a year and the
// school holidays of a date and zone from its tables.
if (args.Length != 4
    || !int.TryParse(args[1], out var annee)
    || !DateTime.TryParseExact(args[2], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
{
    Console.Error.WriteLine("Usage: BrimetorCalendrier.Example <chemin de settings.db> <année> <date yyyy-MM-dd> <zone>");
    return 1;
}

var database = new SettingsDatabase(args[0]);
database.Initialize();
Console.WriteLine($"{database.FilePath} : version {database.GetVersion()}");

Console.WriteLine($"Jours fériés {annee} :");
foreach (var jour in JoursFeriesHelper.GetJoursFeries(annee, new JourFerieRegleRepository(database).GetAll()))
{
    Console.WriteLine($"  {jour.Date:yyyy-MM-dd} {jour.Nom}");
}

var zone = VacancesScolairesHelper.ParseZone(args[3]);
var nom = VacancesScolairesHelper.GetNomVacances(date, zone, new VacancesCalendrierRepository(database).Get());
Console.WriteLine($"Vacances zone {args[3]} le {date:yyyy-MM-dd} : {nom ?? "aucune"}");
return 0;
