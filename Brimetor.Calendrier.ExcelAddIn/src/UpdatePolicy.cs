using Microsoft.Win32;

namespace Brimetor.Calendrier.ExcelAddIn;

/// <summary>
/// Enterprise policy switches for the silent background update checks. A registry value
/// <c>CheckForDataUpdates</c> / <c>CheckForSoftwareUpdates</c> set to <c>0</c> under one of the
/// policy keys below — under <c>HKEY_LOCAL_MACHINE</c> or <c>HKEY_CURRENT_USER</c> — disables the
/// corresponding silent check. Any other value, or no value at all, leaves it enabled.
/// </summary>
internal static class UpdatePolicy
{
    private static readonly string[] Keys =
    [
        @"Software\Policies\Brimetor",
        @"Software\Policies\Brimetor\Calendrier.ExcelAddIn",
    ];

    private const string SoftwareValueName = "CheckForSoftwareUpdates";
    private const string DataValueName = "CheckForDataUpdates";

    public static bool IsSoftwareUpdateDisabled() => IsDisabled(SoftwareValueName);

    public static bool IsDataUpdateDisabled() => IsDisabled(DataValueName);

    private static bool IsDisabled(string valueName)
    {
        // Machine and user hives are both consulted, and a 0 in either is enough to disable the
        // check; a user value cannot re-enable what the machine disabled.
        foreach (var hive in new[] { "HKEY_LOCAL_MACHINE", "HKEY_CURRENT_USER" })
        {
            foreach (var key in Keys)
            {
                // Only a DWORD equal to 0 counts: a string "0", another type or a missing key
                // leaves the check enabled.
                if (Registry.GetValue($@"{hive}\{key}", valueName, null) is int value && value == 0)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
