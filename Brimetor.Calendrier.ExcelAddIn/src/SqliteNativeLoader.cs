using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ExcelDna.Integration;

namespace Brimetor.Calendrier.ExcelAddIn;

/// <summary>
/// The SQLite provider resolves e_sqlite3.dll only on demand, and always from the process
/// directory. Inside Excel the process directory is Excel's install folder, so the native
/// binary is preloaded here, before any calendrier call. Native dependencies can sit right
/// beside the XLL (build output) or in a local runtimes folder. Preloading handles both.
/// </summary>
internal static class SqliteNativeLoader
{
    private const string FileName = "e_sqlite3.dll";

    public static void Preload()
    {
        string? xllDir = Path.GetDirectoryName(ExcelDnaUtil.XllPath);
        // Any architecture other than X86 maps to win-x64, so an Arm64 Excel process would probe
        // the x64 runtimes folder.
        string arch = RuntimeInformation.ProcessArchitecture == Architecture.X86 ? "win-x86" : "win-x64";

        // Order sets precedence: a copy beside the XLL wins over the runtimes folder.
        string[] candidates =
        [
            Path.Combine(xllDir!, FileName),
            Path.Combine(xllDir!, "runtimes", arch, "native", FileName),
        ];

        string? found = candidates.FirstOrDefault(File.Exists);
        if (found is null)
        {
            // The message lists every probed path so a missing deployment can be traced.
            throw new FileNotFoundException(
                $"{FileName} not found. Looked in: {string.Join("; ", candidates)}");
        }

        // Loading by full path puts the module in the process, so the provider's later lookup by
        // name can resolve it.
        NativeLibrary.Load(found);
    }
}
