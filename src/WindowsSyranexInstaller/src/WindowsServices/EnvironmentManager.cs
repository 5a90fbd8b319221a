/*
 * Finds installed software by walking the subkeys of the machine-wide Uninstall key and testing
 * each entry with a predicate, returning the first version that parses. Each public version getter
 * supplies only the predicate and the name of the value to read. FindInstalledVersion owns the
 * registry walk, the order of the 64-bit and 32-bit views, and the logging. The remaining
 * properties pass straight through to Environment, or test whether a service key exists.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;

namespace WindowsServices
{
    /// <summary>
    /// Reads the machine and the installed versions of the packages, the bundle and the J7300
    /// driver from the Uninstall registry; a version is null when it is not installed.
    /// </summary>
    public class EnvironmentManager : IEnvironmentManager
    {
        /// <summary>
        /// This path is relative to HKLM, and FindInstalledVersion opens it under each registry
        /// view in turn.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private readonly ILogger logger;

        public EnvironmentManager(ILogger logger)
        {
            this.logger = logger;
        }

        public bool IsBonjourInstalled
        {
            get
            {
                // Only the presence of the service key is tested; none of its values are read.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Bonjour Service"))
                {
                    return key != null;
                }
            }
        }

        public bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;
        public bool Is64BitProcess => Environment.Is64BitProcess;
        public string ProgramFilesPath => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        public string ProgramFilesX86Path => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

        public Version GetInstalledSyranexPrintUtilityVersion()
        {
            // DisplayName must match exactly and case-sensitively, and a missing or non-string
            // value makes Equals false, so such entries are skipped.
            return FindInstalledVersion(entry => "Syranex Print Utility".Equals(entry.GetValue("DisplayName")), "DisplayVersion");
        }

        public Version GetInstalledSyranexCommunicationServiceVersion()
        {
            return FindInstalledVersion(entry => "Syranex Communication Service".Equals(entry.GetValue("DisplayName")), "DisplayVersion");
        }

        // Burn registers a bundle with its upgrade codes (a multi-string) and its version.
        public Version GetInstalledDriverBundleVersion(string bundleUpgradeCode)
        {
            // A missing value, or one that is not a multi-string, becomes an empty array, so that
            // entry is skipped instead of throwing; upgrade codes are compared ignoring case.
            return FindInstalledVersion(entry => (entry.GetValue("BundleUpgradeCode") as string[] ?? new string[0])
                .Contains(bundleUpgradeCode, StringComparer.OrdinalIgnoreCase), "BundleVersion");
        }

        public Version GetInstalledJ7300DriverVersion()
        {
            // A missing DisplayName becomes an empty string, which never matches; StartsWith here
            // is culture-sensitive and case-sensitive.
            return FindInstalledVersion(entry => (entry.GetValue("DisplayName") as string ?? "").StartsWith("J7300"), "DisplayVersion");
        }

        // A 64-bit Windows keeps 32-bit programs in a second view of the Uninstall key.
        private Version FindInstalledVersion(Func<RegistryKey, bool> isEntry, string versionValue)
        {
            // On a 64-bit OS the native view is searched first, so an entry present in both views
            // yields its 64-bit version.
            RegistryView[] views = Environment.Is64BitOperatingSystem ? new[] { RegistryView.Registry64, RegistryView.Registry32 } : new[] { RegistryView.Default };
            foreach (RegistryView view in views)
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey uninstall = baseKey.OpenSubKey(UninstallKey))
                {
                    // A view without the Uninstall key is skipped rather than treated as a
                    // failure.
                    if (uninstall == null)
                        continue;
                    foreach (string name in uninstall.GetSubKeyNames())
                    {
                        using (RegistryKey entry = uninstall.OpenSubKey(name))
                        {
                            // If a matching entry's version value is missing, not a string or
                            // unparseable (e.g. "1" fails, since Version needs at least two
                            // parts), the entry is passed over and the search goes on.
                            if (entry != null && isEntry(entry) && Version.TryParse(entry.GetValue(versionValue) as string, out Version version))
                            {
                                logger.Log(LogLevel.Basic, $"Found {entry.GetValue("DisplayName")} {version} ({name}, {view}).");
                                // The first match wins, in GetSubKeyNames order, so with several
                                // matching entries that order decides the result.
                                return version;
                            }
                        }
                    }
                }
            }
            // Null means no view held a matching entry with a parsable version.
            return null;
        }
    }
}
