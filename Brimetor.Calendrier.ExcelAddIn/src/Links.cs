using System.ComponentModel;
using System.Diagnostics;

namespace Brimetor.Calendrier.ExcelAddIn;

/// <summary>
/// Website and documentation addresses used by the ribbon and the window.
/// </summary>
internal static class Links
{
    public const string Website = "https://brimetor.example/";
    public const string Documentation = "https://docs.brimetor.example/";

    /// <summary>
    /// Opens an address in the default browser. False if it could not be opened.
    /// </summary>
    public static bool TryOpen(string url)
    {
        try
        {
            // UseShellExecute is needed so the address opens in the default browser instead of
            // being run as a program.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            return false;
        }
    }
}
