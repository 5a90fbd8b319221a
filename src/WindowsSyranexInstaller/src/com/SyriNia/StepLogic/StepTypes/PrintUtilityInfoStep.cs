/*
 * A step that collects the installed component versions and shows them in an information panel.
 * The constructor captures the two package versions from the bootstrapper model, and GetPanel
 * tells the panel which of them exist. OnRun reads the driver version from the driver's INF file
 * and writes all three versions into the step manager's shared context. Each version key is set on
 * every run, with an empty string when the package version is null.
 */
using com.Microsoft.Windows;
using System.IO;
using System.Linq;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.UI.PanelTypes;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    class PrintUtilityInfoStep : StepAbstract
    {
        /// <summary>
        /// A null value here is treated as the package not being present, both in GetPanel and in
        /// OnRun.
        /// </summary>
        private System.Version syranexPrintUtilityVersion;
        private System.Version syranexCommunicationServiceVersion;

        public PrintUtilityInfoStep(StepManager manager) : base(manager)
        {
            // The versions are read once, when the step is built, so later changes to the model
            // are not picked up.
            this.syranexPrintUtilityVersion = manager.BootstrapperModel.BpuPackageVersion;
            this.syranexCommunicationServiceVersion = manager.BootstrapperModel.BcsPackageVersion;
        }

        public override SyranexPanel GetPanel()
        {
            return new PrintUtilityInfoPanel(
                StepManager.Context,
                this.StepManager.Logger,
                this.syranexPrintUtilityVersion != null,
                this.syranexCommunicationServiceVersion != null);
        }

        private string GetDriverVersion()
        {
            // The path is the executable path followed by the configured driver directory and INF
            // file name, joined with backslashes.
            string infPath = string.Format("{0}\\{1}\\{2}",
                                WindowsProxy.GetSystemProxy().GetExecutablePath(),
                                CustomBootstrapperApplication.Config.GetDriverConfigStringValue("DriverDir"),
                                CustomBootstrapperApplication.Config.GetDriverConfigStringValue("InfFile"));

            string[] infLines = File.ReadAllLines(infPath);
            return infLines.Where(x => x.Contains("DriverVer")).First().Split(',').Last().Trim();
        }

        public override int OnRun()
        {
            // The driver version is read before the context is written, so a failure while reading
            // the INF file stops OnRun before any key is set.
            string driverVersion = GetDriverVersion();
            StepManager.Context["DriverVersion"] = driverVersion;

            if (syranexPrintUtilityVersion != null)
            {
                StepManager.Context["PrintUtilityVersion"] = syranexPrintUtilityVersion.ToString();
            }
            else
            {
                // An empty string keeps the key present in the context even when no version is
                // known.
                StepManager.Context["PrintUtilityVersion"] = string.Empty;
            }

            if (syranexCommunicationServiceVersion != null)
            {
                StepManager.Context["CommunicationServiceVersion"] = syranexCommunicationServiceVersion.ToString();
            }
            else
            {
                StepManager.Context["CommunicationServiceVersion"] = string.Empty;
            }
            return 0;
        }

        public override int OnStop()
        {
            return 0;
        }
    }
}
