/*
 * Tests InstallerConfig against the installerConfig.xml copied beside the test assembly. The tests
 * read it, list its two driver options and switch the selected driver, which changes what
 * driver-scoped lookups return. A missing path makes the read fail.
 */
using System.IO;
using System.Linq;
using WindowsSyranexInstaller.src.com.SyriNia.InstallerConfigXml;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using Xunit;

namespace WindowsSyranexInstaller.Tests
{
    public class InstallerConfigTests
    {
        /// <summary>
        /// The path is built from the assembly's folder rather than the working directory, so the
        /// file is found however the test runner is started.
        /// </summary>
        private static readonly string ShippedConfig = Path.Combine(
            Path.GetDirectoryName(typeof(InstallerConfig).Assembly.Location), "printerInformation", "installerConfig.xml");

        [Fact]
        public void SelectDriverConfig_SwitchesTheDriverValuesRead()
        {
            var config = new InstallerConfig();

            Assert.True(config.ReadConfigFile(ShippedConfig, new FileLogger("test.log")));
            string[] names = config.GetDriverOptions().Select(d => d.ToString()).ToArray();
            Assert.Equal(2, names.Length);
            // Before any selection, GetSelectedDriver is null, yet driver values already come from
            // the first option, as the ModelName check shows.
            Assert.Null(config.GetSelectedDriver());
            Assert.Equal(names[0], config.GetDriverConfigStringValue("ModelName"));

            // After selecting the second option, both the selected driver and every driver-scoped
            // value follow it.
            config.SelectDriverConfig(names[1]);

            Assert.Equal(names[1], config.GetSelectedDriver());
            Assert.Equal(names[1], config.GetDriverConfigStringValue("ModelName"));
            // An unknown key yields null rather than an exception.
            Assert.Null(config.GetDriverConfigStringValue("NoSuchKey"));
        }

        [Fact]
        public void ReadConfigFile_MissingFile_ReturnsFalse()
        {
            var config = new InstallerConfig();

            Assert.False(config.ReadConfigFile(Path.Combine(Path.GetTempPath(), "no-such-dir", "installerConfig.xml"), new FileLogger("test.log")));
        }
    }
}
