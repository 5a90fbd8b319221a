using System.Collections.Generic;

namespace WindowsSyranexInstaller.src.com.SyriNia.InstallerConfigXml.Models
{
    /// <summary>
    /// One Driver entry of the installer config: its name, which the driver list shows, and the
    /// values of its child elements by element name.
    /// </summary>
    public class DriverOption
    {
        public string Name { get; }
        public Dictionary<string, string> Values { get; }

        public DriverOption(string name, Dictionary<string, string> values)
        {
            Name = name;
            Values = values;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
