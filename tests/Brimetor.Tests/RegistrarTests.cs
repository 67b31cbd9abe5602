/*
 * Runs the registrar under Mono and reads back the values it writes as XML into Mono's per-user
 * registry store under a temporary HOME. The tests check the OPEN, OPEN1 naming, repeated
 * registration, renumbering after removal, and the usage error.
 */
using System.Xml.Linq;
using Xunit;

namespace Brimetor.Tests;

/// <summary>Runs Registrar.exe as built, with HOME pointing Mono's registry store at an empty folder.</summary>
public sealed class RegistrarTests : IDisposable
{
    private readonly string _home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public void Dispose() => Directory.Delete(_home, true);

    [Fact]
    public void RegisterWritesNextFreeOpenValueOnceForEachVersionPresent()
    {
        // Only the 15.0 key is created, so 16.0 must be written even though it is absent at first,
        // and 14.0 must stay absent.
        Directory.CreateDirectory(OptionsFolder("15.0"));

        Assert.Equal(0, Run("register", "/addins/a.xll").ExitCode);
        Assert.Equal(0, Run("register", "/addins/b.xll").ExitCode);
        // Registering a.xll a second time adds no value.
        Assert.Equal(0, Run("register", "/addins/a.xll").ExitCode);

        var expected = new Dictionary<string, string> { ["OPEN"] = "/R \"/addins/a.xll\"", ["OPEN1"] = "/R \"/addins/b.xll\"" };
        Assert.Equal(expected, Values("16.0"));
        Assert.Equal(expected, Values("15.0"));
        Assert.False(Directory.Exists(OptionsFolder("14.0")));
    }

    [Fact]
    public void UnregisterRemovesTheEntryAndClosesTheGap()
    {
        foreach (var xll in new[] { "/addins/a.xll", "/addins/b.xll", "/addins/c.xll" })
        {
            Run("register", xll);
        }

        // c.xll was registered third as OPEN2 and must move down to OPEN1 once b.xll is gone.
        Assert.Equal(0, Run("unregister", "/addins/b.xll").ExitCode);

        Assert.Equal(
            new Dictionary<string, string> { ["OPEN"] = "/R \"/addins/a.xll\"", ["OPEN1"] = "/R \"/addins/c.xll\"" },
            Values("16.0"));
    }

    [Fact]
    public void WrongArgumentsPrintUsageAndExitWithOne()
    {
        var process = Run("install", "/addins/a.xll");

        Assert.Equal(1, process.ExitCode);
        Assert.StartsWith("Usage: Registrar", process.Error);
    }

    private string OptionsFolder(string version) =>
        Path.Combine(_home, ".mono", "registry", "CurrentUser", "software", "microsoft", "office", version, "excel", "options");

    /// <summary>
    /// Mono keeps each key's values in values.xml as value elements named by their name attribute.
    /// </summary>
    private Dictionary<string, string> Values(string version) =>
        XDocument.Load(Path.Combine(OptionsFolder(version), "values.xml")).Root!.Elements("value")
            .ToDictionary(v => (string)v.Attribute("name")!, v => v.Value);

    private (int ExitCode, string Output, string Error) Run(params string[] args) =>
        MonoProcess.Run("Registrar.exe " + string.Join(" ", args), new() { ["HOME"] = _home });
}
