/*
 * Logs failures through the add-in opened by AddInFixture, then reads the log files in its folder
 * and checks how each failure was written. The other add-in tests in this collection write to the
 * same log, so the asserts match on line endings.
 */
using Brimetor.Calendrier.ExcelAddIn;
using Xunit;

namespace Brimetor.Tests;

[Collection(nameof(AddInFixture))]
public sealed class LoggingTests(AddInFixture addIn)
{
    [Fact]
    public void EachFailureIsLoggedOnceArgumentErrorsAsWarningsOthersAsErrorsWithTheirStack()
    {
        var date = new DateTime(2026, 1, 2);
        // Repeating the same call with the same arguments must add no line, while a different zone
        // argument adds one.
        Logging.LogFunctionFailure("TEST.ARGUMENT", new ArgumentException("Zone inconnue"), date, "X");
        Logging.LogFunctionFailure("TEST.ARGUMENT", new ArgumentException("Zone inconnue"), date, "X");
        Logging.LogFunctionFailure("TEST.ARGUMENT", new ArgumentException("Zone inconnue"), date, "Y");
        try
        {
            // Thrown and caught so that the exception carries a stack trace, whose first frame
            // names this test.
            throw new InvalidOperationException("Panne");
        }
        catch (InvalidOperationException ex)
        {
            Logging.LogFunctionFailure("TEST.PANNE", ex, date);
        }

        var log = Log();
        Assert.Single(log, l => l.EndsWith("[WRN] TEST.ARGUMENT(2026-01-02, 'X'): Zone inconnue"));
        Assert.Single(log, l => l.EndsWith("[WRN] TEST.ARGUMENT(2026-01-02, 'Y'): Zone inconnue"));
        var error = log.FindIndex(l => l.EndsWith("[ERR] TEST.PANNE(2026-01-02) failed"));
        Assert.StartsWith("System.InvalidOperationException: Panne", log[error + 1]);
        Assert.Contains(nameof(EachFailureIsLoggedOnceArgumentErrorsAsWarningsOthersAsErrorsWithTheirStack), log[error + 2]);
    }

    private List<string> Log() =>
        MonoProcess.ReadLog(addIn.Folder).Split([Environment.NewLine], StringSplitOptions.None).ToList();
}
