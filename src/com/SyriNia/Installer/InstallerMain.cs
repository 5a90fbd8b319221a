/*
 * Installer window that, after the base frame setup, picks its title and icon from the configured
 * model name, then starts the wizard at StartStep and logs that setup finished.
 */
using com.SyriNia.UI;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WindowsSyranexInstaller.src;
using WindowsSyranexInstaller.src.com.SyriNia.InstallerConfigXml;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;

namespace com.SyriNia.Installer
{
    public class InstallerMain : SyranexFrame
    {
        /// <summary>
        /// Step id handed to the bootstrapper's Manager at the end of InitGUI; change it before
        /// InitGUI runs to start at another step.
        /// </summary>
        public string StartStep = "Start";

        public ILogger mLogger;
        public InstallerConfig ConfigData { get; set; }

        public InstallerMain()
        {

        }

        public override bool InitGUI()
        {
            // ConfigData must be set before this call because it is read right after base setup; a
            // false base result skips the icon, the step change and the log line.
            if (base.InitGUI())
            {
                // Only model "C1-30" gets its own title and icon; every other model uses the
                // Syranex icon.
                if (ConfigData.GetDriverConfigStringValue("ModelName") == "C1-30")
                {
                    this.Text = "PDC by Syranex Installer";

                    using (Stream icoStream = Utils.AssetUtils.GetStream("PdcIcon.ico"))
                    {
                        this.Icon = new Icon(icoStream);
                    }
                }
                else
                {
                    using (Stream icoStream = Utils.AssetUtils.GetStream("Syranex.ico"))
                    {
                        this.Icon = new Icon(icoStream);
                    }
                }
                
                CustomBootstrapperApplication.Manager.ChangeStep(StartStep);
                CustomBootstrapperApplication.Installer.mLogger.Log(LogLevel.DEBUG, $@"Finished Initilizing GUI ...");

                return true;
            }
            return false;
        }
    }
}
