/*
 * Starts the built add-in under Mono through MonoProcess.RunExcel, feeds it one formula or command
 * per line, and compares the lines it prints and the log it writes. Each test gets its own
 * temporary home folder, which Dispose deletes.
 */
using Xunit;

namespace Brimetor.Tests;

/// <summary>Runs the add-in as built in the Excel stand-in, with its files in a temporary folder.</summary>
public sealed class ExcelHostTests : IDisposable
{
    private readonly string _home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public void Dispose() => Directory.Delete(_home, true);

    [Fact]
    public void StartAndCloseAreLogged()
    {
        Excel();

        var log = MonoProcess.ReadLog(_home);
        Assert.Contains("[INF] Add-in 1.0.0.0 starting. Excel 16", log);
        Assert.Contains("Loaded 12 public holiday rules", log);
        Assert.Contains("School holidays loaded from embedded: revision 1, coverage 9 zones, 2025-09-02 to 2027-06-30", log);
        Assert.EndsWith("[INF] Add-in closed" + Environment.NewLine, log);
    }

    [Fact]
    public void PublicHolidayFunctions()
    {
        Assert.Equal(
            ["TRUE", "FALSE", "Lundi de Pentecôte", "", "TRUE", "FALSE", "Férié", "Ouvré"],
            Excel(
                "=JOUR_FERIE.EST(2026-11-11)",
                "=JOUR_FERIE.EST(2026-11-12)",
                "=JOUR_FERIE.NOM(2026-05-25)",
                "=JOUR_FERIE.NOM(2026-05-26)",
                "=JOUR_FERIE.SI(2026-07-14;;)",
                "=JOUR_FERIE.SI(2026-07-15;;)",
                "=JOUR_FERIE.SI(2026-07-14;\"Férié\";\"Ouvré\")",
                "=JOUR_FERIE.SI(2026-07-15;\"Férié\";\"Ouvré\")"));
    }

    [Fact]
    public void SchoolHolidayFunctionsAnswerNAOutsideCoverageAndValueForAnUnknownZone()
    {
        var output = Excel(
            "=VACANCES.NOM(2026-02-10;\"A\")",
            "=VACANCES.NOM(2026-02-10;\"C\")",
            "=VACANCES.EST_JOUR(2026-02-10;\"c\")",
            "=VACANCES.NOM(2027-07-01;\"A\")",
            "=VACANCES.NOM(2027-08-01;\"A\")",
            "=VACANCES.EST_JOUR(2027-08-01;\"A\")",
            "=VACANCES.NOM(2026-02-10;\"D\")");

        // Status-bar lines are dropped so the seven results line up with the seven formulas.
        // Lower-case "c" is still read as a zone and gives FALSE, dates past the coverage end give
        // #N/A, and zone D gives #VALUE!.
        Assert.Equal(["Hiver", "", "FALSE", "#N/A", "#N/A", "#N/A", "#VALUE!"], output.Where(l => !l.StartsWith("[barre d'état]")));
        // Three formulas give #N/A but only two status-bar messages appear. The line right after
        // the first #N/A must be the VACANCES.NOM one.
        Assert.Equal(2, output.Count(l => l.StartsWith("[barre d'état] VACANCES.")));
        Assert.Contains("[barre d'état] VACANCES.NOM : la date", output.SkipWhile(l => l != "#N/A").ElementAt(1));
        // An unknown zone is logged as a warning with the date and the quoted zone argument.
        Assert.Contains("[WRN] VACANCES.NOM(2026-02-10, 'D'): Zone inconnue : 'D'.", MonoProcess.ReadLog(_home));
    }

    [Fact]
    public void RibbonShowsItsButtonsAndTheUpdateImage()
    {
        var ruban = Excel("ruban");

        Assert.Contains("BrimetorCalendrierDocumentation : « Documentation », activé, image Office Help", ruban);
        Assert.Contains("BrimetorCalendrierDonnees : « Données », activé, image Office TableInsert", ruban);
        Assert.Contains("BrimetorCalendrierAbout : « À propos », activé, image Office Info", ruban);
        Assert.Contains(ruban, l => l.StartsWith("BrimetorCalendrierUpdate : ") && l.EndsWith("image UpdateAvailable chargée"));
    }

    private string[] Excel(params string[] lines)
    {
        var (exitCode, output, error) = MonoProcess.RunExcel(_home, lines);
        // The error stream is the assert message, so a failed run shows why.
        Assert.True(exitCode == 0, error);
        // Drops trailing empty lines only, by reversing, skipping and reversing back. Empty lines
        // inside the output stay, such as the empty name for a non-holiday.
        return output.Split([Environment.NewLine], StringSplitOptions.None).Reverse().SkipWhile(l => l.Length == 0).Reverse().ToArray();
    }
}
