/*
 * Shows the printer registration step. It has a title, a description with the model name and a
 * registration link, a large backdrop icon, the step progress bar at 0.8, and the selected
 * printer's serial number in large bold text. The serial number comes from the SerialNumber
 * context value when the step manager finds one; otherwise a not-found message is shown.
 */
using System;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using com.SyriNia.Utils;
using System.Windows.Forms;
using WindowsSyranexInstaller.src.com.SyriNia.Assets;
using System.Drawing;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes {
    /// <summary>
    /// Class for the register printer panel.<br/>
    /// Intended Context Values:<br/>
    /// [Input]  SerialNumber - Serial number of selected printer.<br/><br/>
    /// </summary>
    class RegisterPrinterPanel : SyranexPanel {
        #region Constructors
        public RegisterPrinterPanel(StepContext<string, string> context, ILogger logger) : base(context, logger) { }
        #endregion

        #region Initialization Functions
        /// <summary>
        /// <see cref="SyranexPanel.InitGUI"/>
        /// </summary>
        public override void InitGUI() {
            base.InitGUI();
            SetTitle(Properties.Resources.registerPrinterTitle);

            // The "<PrinterName>" placeholder in the resource text is replaced with the ModelName
            // value from the driver configuration.
            string description = Properties.Resources.registerPrinterDescription.Replace("<PrinterName>", CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName"));

            SetDescription(description, 50, ContentAlignment.TopLeft, "http://printer-vendor.example/register", "printer-vendor.example/register");

            SetBackdropIcon(AssetUtils.GetStream("register_black_48dp.png"),
                Theme.BackdropIconColor, new Size(300, 300));

            SetStepProgressBar(0.8f);

            Label serialNumber = new Label();
            serialNumber.Font = new Font("Segoe UI", 24.0f, FontStyle.Bold);
            serialNumber.TextAlign = ContentAlignment.TopCenter;
            serialNumber.AutoSize = true;
            serialNumber.Text = Properties.Resources.serialNumberNotFound;
            // Equal minimum and maximum widths pin the auto-sized label to the panel width, while
            // its height can grow from 50 to 150 so a long value wraps onto more lines.
            serialNumber.MinimumSize = new Size(Width, 50);
            serialNumber.MaximumSize = new Size(Width, 150);
            serialNumber.Margin = new Padding(0, 50, 0, 0);
            if (StepManager.SearchContext("SerialNumber") != null) {
                serialNumber.Text = StepManager.SearchContext("SerialNumber");
            }
            TopDownPanel.Controls.Add(serialNumber);
        }
        #endregion
    }
}
