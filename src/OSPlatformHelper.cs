/*
 * Maps the running OS's version string to a short platform label, checking a fixed list first and
 * falling back to a regex for newer Windows versions.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace com.SyriNia.src.InstallLogic
{
    public static class OSPlatformHelper
    {
        /// <summary>
        /// Order matters: the first entry contained in the version string wins, so the combined
        /// "Windows 98; Win 9x 4.90" is checked before its two parts.
        /// </summary>
        private static IList<string> _existingOSPlatforms = new List<string>() {"Windows NT 6.3", "Windows NT 6.2", "Windows NT 6.1", "Windows NT 6.0",
                    "Windows NT 5.2", "Windows NT 5.1", "Windows NT 5.01", "Windows NT 5.0", "Windows NT 4.0", "Windows 98; Win 9x 4.90",
                    "Win 9x 4.90", "Windows 98", "Windows 95", "Windows CE"};

        public static string GetCurrentOSPlatform()
        {
            String currentVersion = System.Environment.OSVersion.ToString();
            foreach (String existingOSPlatform in _existingOSPlatforms)
            {
                if (currentVersion.Contains(existingOSPlatform))
                {
                    return existingOSPlatform;
                }
            }

            //for Win10, parse out the Windows version
            Regex pattern = new Regex(@"Windows\s+\S+\s*\d*\.*\d*");
            // For "Microsoft Windows NT 10.0.19045.0" this matches "Windows NT 10.0"; with no
            // match the full version string is returned.
            Match match = pattern.Match(currentVersion);
            if (match.Success)
            {
                return match.ToString().Trim();
            }
            return currentVersion;
        }
    }
}
