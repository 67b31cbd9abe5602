/*
 * Checks school holiday lookups on the calendar built from the shipped data, and the errors for
 * dates outside coverage, unknown zones and a missing calendar. It also checks the reason given
 * when a dataset is refused, and how VacancesStore chooses between the shipped data and a
 * downloaded copy in a per-test temporary folder.
 */
using Brimetor.Calendrier;
using Brimetor.Calendrier.Data;
using Xunit;

namespace Brimetor.Tests;

public sealed class VacancesTests : IDisposable
{
    /// <summary>
    /// One valid zone entry, reused to build a duplicate-zone dataset and a revision 2 file.
    /// </summary>
    private const string Zone = """{"zone":"A","dateMin":"2025-09-02","dateMax":"2027-06-30","periodes":[{"nom":"Hiver","debut":"2026-02-07","reprise":"2026-02-23"}]}""";

    /// <summary>
    /// The folder is not created here. Tests that write create it, and Dispose deletes it only if
    /// it exists.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public void Dispose()
    {
        if (Directory.Exists(_folder))
        {
            Directory.Delete(_folder, true);
        }
    }

    private VacancesStore Store => new(Path.Combine(_folder, "vacances.json"));

    /// <summary>
    /// Built once from the shipped data, since absent.json is never found.
    /// </summary>
    private static readonly VacancesCalendrier Calendrier = new VacancesStore("absent.json").Load().Donnees.ToCalendrier();

    [Fact]
    public void NameOfTheHolidaysHoldingTheDay()
    {
        Assert.Equal("Hiver", VacancesScolairesHelper.GetNomVacances(new DateTime(2026, 2, 10), ZoneVacances.A, Calendrier));
        // Zone text is matched with surrounding spaces trimmed and case ignored. The date is the
        // first day of the summer period in that zone.
        Assert.Equal("Été austral", VacancesScolairesHelper.GetNomVacances(new DateTime(2025, 12, 19), VacancesScolairesHelper.ParseZone(" réunion "), Calendrier));
        // Reprise is the day classes resume.
        Assert.False(VacancesScolairesHelper.EstJourVacances(new DateTime(2026, 2, 23), ZoneVacances.A, Calendrier));
        // The spelling without the accent maps to the same zone.
        Assert.Equal(ZoneVacances.Reunion, VacancesScolairesHelper.ParseZone("Reunion"));
    }

    [Fact]
    public void DayOutsideCoverageUnknownZoneAndNoCalendarThrow()
    {
        // The date is the day after the zone's coverage end, and the exception carries the zone
        // and both coverage bounds.
        var ex = Assert.Throws<DateHorsCouvertureException>(() => VacancesScolairesHelper.GetNomVacances(new DateTime(2027, 7, 1), ZoneVacances.B, Calendrier));
        Assert.Equal((ZoneVacances.B, "2025-09-02", "2027-06-30"), (ex.Zone, ex.DateMin.ToString("yyyy-MM-dd"), ex.DateMax.ToString("yyyy-MM-dd")));
        Assert.Contains("Réunion", Assert.Throws<ArgumentException>(() => VacancesScolairesHelper.ParseZone("D")).Message);
        // A digit is refused rather than read as a zone number.
        Assert.Throws<ArgumentException>(() => VacancesScolairesHelper.ParseZone("1"));
        Assert.Throws<InvalidOperationException>(() => VacancesScolairesHelper.GetNomVacances(new DateTime(2026, 2, 10), ZoneVacances.A, null));
    }

    [Theory]
    [InlineData("{", "JSON")]
    [InlineData("""{"zones":[]}""", "Révision")]
    [InlineData("""{"revision":0,"zones":[]}""", "Révision")]
    [InlineData("""{"revision":1,"zones":[{"zone":"D","dateMin":"2025-09-02","dateMax":"2027-06-30"}]}""", "inconnue")]
    [InlineData("""{"revision":1,"zones":[""" + Zone + "," + Zone + "]}", "double")]
    [InlineData("""{"revision":1,"dateRevision":"2026-13-01","zones":[]}""", "2026-13-01")]
    [InlineData("""{"revision":1,"zones":[{"zone":"A","dateMin":"2027-09-02","dateMax":"2027-06-30"}]}""", "après")]
    [InlineData("""{"revision":1,"zones":[{"zone":"A","dateMin":"2025-09-02","dateMax":"2027-06-30","periodes":[{"nom":"Hiver","debut":"2026-02-23","reprise":"2026-02-23"}]}]}""", "reprise")]
    public void InvalidDatasetsAreRefusedWithTheReason(string json, string reason)
    {
        // Each case breaks one rule, and the error must contain the given word: invalid JSON,
        // missing or zero revision, unknown zone, a zone listed twice, an impossible date, dateMin
        // after dateMax, and a reprise not after debut.
        Assert.False(VacancesDonnees.TryParse(json, out _, out var error));
        Assert.Contains(reason, error);
    }

    [Fact]
    public void StoreLoadsTheNewerDownloadedCopyElseTheShippedData()
    {
        // With no file in the folder, Load gives the shipped revision 1 and no warning.
        var shipped = Store.Load();
        Assert.Equal(("embedded", 1, null), (shipped.Origine, shipped.Donnees.Revision, shipped.Avertissement));
        Assert.Equal(9, shipped.Donnees.Zones.Count);
        Assert.Equal("9 zones, 2025-09-02 to 2027-06-30", shipped.Donnees.Resume());

        Directory.CreateDirectory(_folder);
        // An unreadable file falls back to the shipped data, and the warning names the file.
        File.WriteAllText(Path.Combine(_folder, "vacances.json"), "{ pas du JSON");
        var broken = Store.Load();
        Assert.Equal("embedded", broken.Origine);
        Assert.Contains(Path.Combine(_folder, "vacances.json"), broken.Avertissement);

        var json = """{"revision":2,"dateRevision":"2026-12-01","zones":[""" + Zone + "]}";
        Assert.True(VacancesDonnees.TryParse(json, out var newer, out _));
        // Revision 2 beats the shipped revision 1, so it is written and the next Load takes it
        // from the cache.
        Assert.True(Store.SaveIfNewer(json, newer));
        var cache = Store.Load();
        Assert.Equal(("cache", 2, "2026-12-01"), (cache.Origine, cache.Donnees.Revision, cache.Donnees.DateRevision?.ToString("yyyy-MM-dd")));
    }

    [Fact]
    public void SaveIfNewerKeepsTheInstalledRevisionAgainstAnOlderOrEqualOne()
    {
        // The installed data is not newer than itself, so nothing is written and the file is never
        // created.
        Assert.False(Store.SaveIfNewer("{}", Store.Load().Donnees));
        Assert.False(File.Exists(Path.Combine(_folder, "vacances.json")));
    }
}
