/*
 * Adds or removes an Excel add-in load entry for an .xll path in the current user's registry, for
 * each listed Office version. Main checks the arguments, resolves the path to a full path and, per
 * version, opens the Excel Options key and passes it to Register or Unregister. Both read the
 * numbered OPEN values as a list, change it, and write it back through WriteEntries so the
 * numbering has no gaps.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimetor.ExcelAddIn.Registrar
{
    internal static class Program
    {
        /// <summary>
        /// Each entry is a version key under Software\Microsoft\Office, and all three are visited
        /// in this order.
        /// </summary>
        private static readonly string[] OfficeVersions = { "16.0", "15.0", "14.0" };

        private static int Main(string[] args)
        {
            // Returns exit code 1 on wrong arguments and 0 after the loop otherwise.
            if (args.Length != 2 || (args[0] != "register" && args[0] != "unregister"))
            {
                Console.Error.WriteLine("Usage: Registrar (register|unregister) <chemin du .xll>");
                return 1;
            }

            var xllPath = System.IO.Path.GetFullPath(args[1]);
            var isRegister = args[0] == "register";

            foreach (var version in OfficeVersions)
            {
                var keyPath = @"Software\Microsoft\Office\" + version + @"\Excel\Options";
                using (var exists = Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    // Versions without an Options key are skipped, except that registering creates
                    // the key for 16.0.
                    if (exists == null && !(isRegister && version == "16.0"))
                        continue;
                }

                using (var options = Registry.CurrentUser.CreateSubKey(keyPath, true))
                {
                    if (isRegister)
                        Register(options, xllPath);
                    else
                        Unregister(options, xllPath);
                }
            }

            return 0;
        }

        private static void Register(RegistryKey options, string xllPath)
        {
            var entries = ReadEntries(options);
            // Registering twice changes nothing: any existing entry that contains the path, in any
            // letter case, leaves the key as it is.
            if (entries.Any(entry => IsSameXll(entry, xllPath)))
                return;

            entries.Add(Format(xllPath));
            WriteEntries(options, entries);
        }

        private static void Unregister(RegistryKey options, string xllPath)
        {
            var entries = ReadEntries(options);
            // Removes every matching entry and rewrites the values only if something was removed.
            if (entries.RemoveAll(entry => IsSameXll(entry, xllPath)) > 0)
                WriteEntries(options, entries);
        }

        private static List<string> ReadEntries(RegistryKey options)
        {
            var entries = new List<string>();
            // Reading stops at the first missing or non-string name, so entries after a gap are
            // not seen.
            for (var i = 0; ; i++)
            {
                var entry = options.GetValue(ValueName(i)) as string;
                if (entry == null)
                    break;

                entries.Add(entry);
            }

            return entries;
        }

        private static void WriteEntries(RegistryKey options, List<string> entries)
        {
            // Example: with three old entries and two new ones, this writes OPEN and OPEN1, then
            // deletes OPEN2, so no stale tail remains.
            var oldCount = ReadEntries(options).Count;
            for (var i = 0; i < entries.Count; i++)
                options.SetValue(ValueName(i), entries[i], RegistryValueKind.String);

            for (var i = entries.Count; i < oldCount; i++)
                options.DeleteValue(ValueName(i), throwOnMissingValue: false);
        }

        private static string ValueName(int index)
        {
            // Index 0 maps to OPEN and index 2 to OPEN2.
            return index == 0 ? "OPEN" : "OPEN" + index.ToString();
        }

        private static string Format(string xllPath)
        {
            // Builds the load string, with the path in quotes after the /R switch.
            return "/R \"" + xllPath + "\"";
        }

        private static bool IsSameXll(string entry, string xllPath)
        {
            return entry.IndexOf(xllPath, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
