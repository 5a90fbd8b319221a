using System.Drawing;
using System.Windows.Forms;
using com.SyriNia.src.InstallLogic;
using com.SyriNia.UI;
using com.SyriNia.Utils;
using com.SyriNia.Wizard.Xml;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using Xunit;

namespace WindowsSyranexInstaller.Tests
{
    public class LibraryPartsTests
    {
        [Fact]
        public void LibraryParts_ParseStepsShowLogLinesNamePlatformAndLoadAssets()
        {
            var model = new XmlWizardModel();
            Assert.True(model.InitFromXml("<wizard><step id=\"Start\" type=\"Welcome\"/><other/></wizard>"));
            Assert.Equal("Welcome", model.GetStepById("Start").StepType);
            Assert.False(model.InitFromXml("<steps/>"));
            Assert.Equal("Failed to find root node!", model.LastError);

            var console = new DebugConsole();
            console.Log(LogLevel.DEBUG, "first");
            console.Log(LogLevel.Info, "second");
            Assert.Equal("[Debug1] first\n[] second\n", console.Controls[0].Text.Replace("\r", ""));

            Assert.False(string.IsNullOrEmpty(OSPlatformHelper.GetCurrentOSPlatform()));

            using (var icon = new Icon(AssetUtils.GetStream("Syranex.ico")))
                Assert.True(icon.Width > 0);
            Assert.Null(AssetUtils.GetStream("missing.png"));
        }
    }
}
