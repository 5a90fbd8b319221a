using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using WindowsSyranexInstaller.src.com.SyriNia.InstallerConfigXml.Models;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;

namespace WindowsSyranexInstaller.src.com.SyriNia.InstallerConfigXml
{
    /// <summary>
    /// Reads the Installer values and the Driver entries of installerConfig.xml. Driver values are
    /// read from the selected driver, or from the first one until a driver is selected.
    /// </summary>
    public class InstallerConfig
    {
        private Dictionary<string, string> installerValues = new Dictionary<string, string>();
        private List<DriverOption> driverOptions = new List<DriverOption>();
        private Dictionary<string, string> driverValues = new Dictionary<string, string>();
        private string selectedDriver;

        /// <summary>
        /// Returns false, after logging why, when the file is missing or is not a config of the
        /// expected form.
        /// </summary>
        public bool ReadConfigFile(string path, ILogger logger)
        {
            try
            {
                XElement wizard = XDocument.Load(path).Element("Wizard");
                installerValues = wizard.Element("Installer").Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
                // A driver is named by its ModelName, which is also what the elevated process gets.
                driverOptions = wizard.Element("Drivers").Elements("Driver")
                    .Select(d => d.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value))
                    .Select(values => new DriverOption(values["ModelName"], values))
                    .ToList();
                driverValues = driverOptions.First().Values;
                return true;
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, string.Format("Cannot read installer config [{0}]: {1}", path, ex.Message));
                return false;
            }
        }

        public string GetInstallerConfigStringValue(string key)
        {
            string value;
            installerValues.TryGetValue(key, out value);
            return value;
        }

        public string GetDriverConfigStringValue(string key)
        {
            string value;
            driverValues.TryGetValue(key, out value);
            return value;
        }

        public List<DriverOption> GetDriverOptions()
        {
            return driverOptions;
        }

        public void SelectDriverConfig(string name)
        {
            driverValues = driverOptions.First(d => d.Name == name).Values;
            selectedDriver = name;
        }

        /// <summary>
        /// Null until SelectDriverConfig is called.
        /// </summary>
        public string GetSelectedDriver()
        {
            return selectedDriver;
        }
    }
}
