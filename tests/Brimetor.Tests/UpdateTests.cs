/*
 * Exercises the update checks of the add-in opened by AddInFixture: the software check and what
 * the ribbon then shows, the holiday data update started with the add-in, and a policy that turns
 * the software check off. It also covers the manifest parser's rules on URLs, JSON and versions.
 * The expected results follow what the update server answers, version 1.1.0 and data revision 2.
 */
using Brimetor.Calendrier.Data;
using Brimetor.Calendrier.ExcelAddIn;
using Brimetor.Calendrier.Updates;
using Xunit;

namespace Brimetor.Tests;

/// <summary>The update checks against the download server's stand-in (stubs/update-server/start.sh).</summary>
[Collection(nameof(AddInFixture))]
public sealed class UpdateTests(AddInFixture addIn)
{
    [Fact]
    public async Task SoftwareCheckFindsTheNewVersionAndTheRibbonOffersIt()
    {
        var check = await SoftwareUpdateChecker.CheckAsync();

        Assert.Equal(UpdateCheckStatus.UpdateAvailable, check.Status);
        Assert.Equal("https://mises-a-jour.example/calendrier-excel-addin/1.1.0/Brimetor.Calendrier.ExcelAddIn.zip", check.Manifest!.DownloadUrl.AbsoluteUri);
        // A new Ribbon shows the outcome of the check just made, so that outcome is held outside
        // the instance.
        var ribbon = new Ribbon();
        Assert.True(ribbon.GetUpdateEnabled(null));
        Assert.Equal("Nouvelle version disponible", ribbon.GetUpdateLabel(null));
        Assert.Equal("Version installée : 1.0.0\nVersion disponible : 1.1.0", ribbon.GetUpdateSupertip(null));

        // A version published without a build number is shown with one.
        Assert.True(UpdateManifest.TryParse("""{"version":"1.1","downloadUrl":"https://mises-a-jour.example/a.zip"}""", out var sansBuild));
        // ShowUpdate replaces the manifest on display, and a version of 1.1 is shown as 1.1.0.
        Ribbon.ShowUpdate(sansBuild);
        Assert.Equal("Version installée : 1.0.0\nVersion disponible : 1.1.0", ribbon.GetUpdateSupertip(null));
    }

    [Fact]
    public async Task DataUpdateAtStartupSavesRevision2ThenFindsItUpToDateAndTheNextLoadTakesIt()
    {
        var saved = Path.Combine(addIn.DataFolder, "vacances.json");
        // The data update starts with the add-in and runs in the background. This waits up to 100
        // tries of 100 ms, about ten seconds, for it to set RestartRequired.
        for (var i = 0; i < 100 && !VacancesUpdater.RestartRequired; i++)
        {
            await Task.Delay(100);
        }

        Assert.True(VacancesUpdater.RestartRequired);
        // Revision 2 is already saved, so a second run finds nothing newer.
        Assert.Equal(VacancesUpdateStatus.UpToDate, await VacancesUpdater.UpdateAsync());
        var next = new VacancesStore(saved).Load();
        Assert.Equal(("cache", 2), (next.Origine, next.Donnees.Revision));
    }

    [Fact]
    public void APolicyStopsTheSoftwareCheckAtStartup()
    {
        // A separate home whose registry store holds only a CheckForSoftwareUpdates policy value
        // of 0.
        var home = Directory.CreateDirectory(Path.Combine(addIn.Folder, "policy")).FullName;
        var policies = Directory.CreateDirectory(Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "policies", "brimetor")).FullName;
        File.WriteAllText(Path.Combine(policies, "values.xml"), """<values><value name="CheckForSoftwareUpdates" type="int">0</value></values>""");

        Assert.Equal(0, MonoProcess.RunExcel(home).ExitCode);

        var log = MonoProcess.ReadLog(home);
        Assert.Contains("Software update check disabled by policy", log);
        // When the policy stops the check, no check line at all is logged.
        Assert.DoesNotContain("Update check", log);
    }

    [Theory]
    [InlineData("https://mises-a-jour.example/a.zip", true)]
    [InlineData("https://telechargement.mises-a-jour.example/a.zip", true)]
    [InlineData("http://mises-a-jour.example/a.zip", false)]
    [InlineData("https://xmises-a-jour.example/a.zip", false)]
    [InlineData("https://mises-a-jour.example.attaquant.example/a.zip", false)]
    public void ManifestsAreTrustedOnlyOverHttpsFromTheDomainAndItsSubdomains(string url, bool trusted)
    {
        // Only https is accepted, and only a host equal to the domain or ending in a dot plus the
        // domain. A prefix glued onto the name, or further labels after the domain, fail.
        Assert.Equal(trusted, UpdateManifest.TryParse($$"""{"version":"1.1.0","downloadUrl":"{{url}}"}""", out _));
    }

    [Theory]
    [InlineData("{", false)]
    [InlineData("""{"version":"1.1.0"}""", false)]
    [InlineData("""{"version":"un","downloadUrl":"https://mises-a-jour.example/a.zip"}""", false)]
    [InlineData("""{"version":"1.0","downloadUrl":"https://mises-a-jour.example/a.zip"}""", true)]
    public void InvalidManifestsAreRefused(string json, bool valid)
    {
        Assert.Equal(valid, UpdateManifest.TryParse(json, out _));
    }

    [Theory]
    [InlineData("1.0", "1.0.0.0", false)]
    [InlineData("1.0.1", "1.0.0.0", true)]
    [InlineData("1.1", "1.0.9", true)]
    [InlineData("1.0.0.9", "1.0.0", false)]
    public void VersionsCompareWithAndWithoutABuildNumber(string published, string installed, bool newer)
    {
        Assert.True(UpdateManifest.TryParse($$"""{"version":"{{published}}","downloadUrl":"https://mises-a-jour.example/a.zip"}""", out var manifest));
        Assert.Equal(newer, manifest.IsNewerThan(Version.Parse(installed)));
    }
}
