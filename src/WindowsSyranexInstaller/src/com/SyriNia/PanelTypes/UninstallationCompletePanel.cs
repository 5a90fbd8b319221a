/*
 * Shows the final uninstall step with a completion title and a thank-you description. The
 * ModelName from the driver configuration is formatted into that description, which is followed by
 * a web link. The panel has no context-driven behavior of its own.
 */
using System;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes {
    /// <summary>
    /// Class for the UninstallationCompletePanel
    /// </summary>
    public class UninstallationCompletePanel : SyranexPanel {
        #region Constructors
        public UninstallationCompletePanel(StepContext<String, String> context, ILogger logger) : base(context, logger) {

        }
        #endregion

        #region Initialization Functions
        /// <summary>
        /// <see cref="SyranexPanel.InitGUI"/>
        /// </summary>
        public override void InitGUI() {
            base.InitGUI();
            SetTitle(Properties.Resources.uninstallCompleteTitle);
            string description = string.Format(Properties.Resources.thankYouUninstallMessage, CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName"));
            SetDescription(description, 100, System.Drawing.ContentAlignment.TopLeft, "https://www.printer-vendor.example", "printer-vendor.example");
        }
        #endregion
    }
}
