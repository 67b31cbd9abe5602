/*
 * Shows a status-bar message at most once per key for the process lifetime, queuing the display as
 * an Excel macro and swallowing any failure.
 */
using System.Collections.Concurrent;
using ExcelDna.Integration;
using Serilog;

namespace Brimetor.Calendrier.ExcelAddIn;

internal static class StatusBarWarning
{
    /// <summary>
    /// Used as a concurrent set; the byte value is ignored.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> Shown = new();

    public static void ShowOnce(string key, string message)
    {
        try
        {
            // The key is claimed before display, so a later display failure still counts as shown.
            if (!Shown.TryAdd(key, 0))
            {
                return;
            }

            // XlCall must run in Excel's macro context, not on the calling thread.
            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                try
                {
                    _ = XlCall.Excel(XlCall.xlcMessage, true, message);
                }
                catch (Exception)
                {
                    // Background update warnings are advisory only.
                }
            });
        }
        catch (Exception)
        {
            // Never let a failed warning display affect Excel.
        }
    }
}
