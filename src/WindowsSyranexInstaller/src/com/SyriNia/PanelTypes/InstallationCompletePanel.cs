using System;
using System.Drawing;
using System.Windows.Forms;
using WindowsSyranexInstaller.Properties;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes
{
    /// <summary>
    /// InstallationCompletePanel is a panel for the Installation Complete page in the installer
    /// </summary>
    public class InstallationCompletePanel : SyranexPanel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationCompletePanel"/> class.
        /// </summary>
        /// <param name="context"><see cref="StepContext{TKey, TValue}"/> context that will be used to set the Panel up</param>
        /// <param name="logger"><see cref="ILogger"/> logger that this Panel will use for any print statements/logging</param>
        public InstallationCompletePanel(StepContext<string, string> context, ILogger logger) : base(context, logger)
        {
        }

        /// <summary>
        /// Final page: the step bar is set to full and the thank-you text names the model from the
        /// driver config.
        /// </summary>
        public override void InitGUI()
        {
            base.InitGUI();

            this.SetTitle(Resources.installCompleteTitle);

            // Every "<PrinterName>" in the message is replaced with ModelName; a null ModelName
            // removes the placeholder.
            string thankYouMessage = Resources.thankYouMessage.Replace("<PrinterName>", CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName"));

            this.SetDescription(thankYouMessage, 100, ContentAlignment.TopLeft, "https://www.vendor.example", "vendor.example");
            this.SetStepProgressBar(1f);

            // The image is stretched to the panel size rather than tiled.
            this.BackgroundImage = Image.FromStream(global::com.SyriNia.Utils.AssetUtils.GetStream("firework.png"));
            this.BackgroundImageLayout = ImageLayout.Stretch;
        }
    }
}
