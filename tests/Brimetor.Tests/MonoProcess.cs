using System.Diagnostics;

namespace Brimetor.Tests;

/// <summary>Runs one of the programs as built, from the test output folder, under Mono.</summary>
internal static class MonoProcess
{
    public static (int ExitCode, string Output, string Error) Run(
        string arguments, Dictionary<string, string>? environment = null, IEnumerable<string>? input = null)
    {
        var start = new ProcessStartInfo("mono", arguments)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Path.GetDirectoryName(typeof(MonoProcess).Assembly.Location),
        };
        foreach (var variable in environment ?? [])
        {
            start.EnvironmentVariables[variable.Key] = variable.Value;
        }

        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        foreach (var line in input ?? [])
        {
            process.StandardInput.WriteLine(line);
        }

        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error.Result);
    }

    /// <summary>Runs the add-in in the Excel stand-in, with its files under home.</summary>
    public static (int ExitCode, string Output, string Error) RunExcel(string home, IEnumerable<string>? input = null) =>
        Run("ExcelHost.exe Brimetor.Calendrier.ExcelAddIn.dna", new() { ["XDG_DATA_HOME"] = home, ["HOME"] = home }, input);

    /// <summary>The add-in's log under home, read while the add-in may still be writing it.</summary>
    public static string ReadLog(string home) => string.Concat(
        Directory.GetFiles(Path.Combine(home, "Brimetor", "Calendrier.ExcelAddIn", "logs")).Select(file =>
        {
            using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd();
        }));
}
