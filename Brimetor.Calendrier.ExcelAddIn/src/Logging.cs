using System.Collections.Concurrent;
using ExcelDna.Integration;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Brimetor.Calendrier.ExcelAddIn;

/// <summary>
/// Local logs for problem diagnosis. Nothing is sent anywhere: this is a local file.
/// A log is written when a worksheet function fails unexpectedly, not on every call.
/// </summary>
static class Logging
{
    /// <summary>
    /// Failures already reported, so that a function called for every row of a sheet does not
    /// open a file handle and rewrite the log file thousands of times.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> ReportedFailures = new();

    /// <summary>
    /// Folder holding the log files.
    /// </summary>
    public static string? Folder { get; private set; }

    /// <summary>
    /// Logs an unexpected failure of a worksheet function.
    /// </summary>
    public static void LogFunctionFailure(string function, Exception ex, params object[] arguments)
    {
        try
        {
            // Dates are written as yyyy-MM-dd so the key and the log do not depend on the user's
            // culture; other arguments are quoted.
            var joined = string.Join(", ", arguments.Select(a => a is DateTime dt ? dt.ToString("yyyy-MM-dd") : $"'{a}'"));
            var key = $"{function}|{joined}|{ex.GetType().Name}|{ex.Message}";
            // Only the first occurrence of each function, argument, exception type and message
            // combination is logged for the life of the process.
            if (!ReportedFailures.TryAdd(key, 0))
            {
                return;
            }

            // Argument errors come from user input and are logged as warnings without a stack
            // trace.
            if (ex is ArgumentException)
            {
                // An invalid date given by the user: logged, but it is not a bug.
                Log.Warning("{Function}({Arguments}): {Message}", function, joined, ex.Message);
            }
            else
            {
                Log.Error(ex, "{Function}({Arguments}) failed", function, joined);
            }
        }
        catch (Exception)
        {
            // Logging must never add a failure of its own.
        }
    }

    /// <summary>
    /// Initializes the Serilog logger.
    /// </summary>
    /// <param name="folder">Folder holding the log files.</param>
    public static void Initialize(string folder)
    {
        Folder = folder;

        try
        {
            // shared lets several Excel processes write to the same file; with daily and 1 MB
            // rolling, 7 files are kept.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(
                    Path.Combine(folder, "Calendrier.ExcelAddIn-.log"),
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 7,
                    // 1 MB per file at most, so logs never take much disk space.
                    fileSizeLimitBytes: 1_000_000,
                    rollOnFileSizeLimit: true,
                    shared: true,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    restrictedToMinimumLevel: LogEventLevel.Verbose)
                .CreateLogger();

            Log.Information(
                "Add-in {Version} starting. Excel {ExcelVersion} ({Bitness}), {OS}, {Runtime}, xll: {Xll}",
                typeof(Logging).Assembly.GetName().Version,
                ExcelDnaUtil.ExcelVersion,
                System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture,
                System.Runtime.InteropServices.RuntimeInformation.OSDescription,
                System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription,
                ExcelDnaUtil.XllPath);
        }
        catch (Exception)
        {
            // Logging must never prevent the add-in from loading.
        }
    }

    /// <summary>
    /// Flushes and closes the logger.
    /// </summary>
    public static void Close() => Log.CloseAndFlush();
}
