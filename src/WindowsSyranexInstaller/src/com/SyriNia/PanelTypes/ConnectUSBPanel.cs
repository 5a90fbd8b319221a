/*
 * Shows a wizard step that asks the user to connect the printer over USB, then waits for the
 * shared step context to report that Windows recognizes the driver. InitGUI builds the title, a
 * description and a sync icon. InitControls disables Next so the user cannot move on yet. When the
 * context key DriverExists changes to exactly "True", OnContextChanged calls Connected. Connected
 * swaps in a green check icon, shows the connected message, recenters the description and enables
 * Next. Any other value, or a change to another key, leaves the panel waiting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;
using com.SyriNia.Utils;
using WindowsSyranexInstaller.src.com.SyriNia.Assets;
using com.Microsoft.Windows;
using System.Drawing.Drawing2D;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes {
    /// <summary>
    /// Class for the connect USB panel.<br/>
    /// Intended Context Values:<br/>
    /// [Input] DriverExists:"True" - indicates that driver is recognized by Windows OS as installed.<br/><br/>
    /// 
    /// </summary> 
    class ConnectUSBPanel : SyranexPanel {
        #region Properties
        public LinkLabel Description { get; protected set; }
        public PictureBox Picture { get; protected set; }
        #endregion

        #region Constructors
        public ConnectUSBPanel(StepContext<string, string> context, ILogger logger) : base(context, logger) { }
        #endregion

        #region Initialization Functions
        /// <summary>
        /// <see cref="SyranexPanel.InitGUI"/>
        /// </summary>
        public override void InitGUI() {
            base.InitGUI();
            SetTitle(Properties.Resources.connectPrinterTitle);

            // The description and picture are kept as properties because Connected later replaces
            // their text and image.
            Description = SetDescription(Properties.Resources.syncMessage, 0, ContentAlignment.TopCenter);
            Picture = AddImage(AssetUtils.GetStream("sync_black_48dp.png"), new Size(Width, 150), CommonColors.SyranexBlue);
        }

        /// <summary>
        /// <see cref="SyranexPanel.InitControls"/>
        /// </summary>
        public override void InitControls() {
            base.InitControls();
            // Next stays disabled until the driver is reported, so the user cannot skip this step.
            NavigationButtons["Next"].Enabled = false;
        }
        #endregion

        #region UI Functions
        /// <summary>
        /// Applies greenish tint to checkmark and enables next button once connected.
        /// </summary>
        private void Connected() {
            Image image = Image.FromStream(AssetUtils.GetStream("check_circle_black_48dp.png"));
            // The black check icon is tinted green before it replaces the sync picture.
            image = RecolorImage(image, Color.Green);
            Picture.Image = image;

            Description.Text = Properties.Resources.connectedMessage;
            using (Graphics graphics = this.CreateGraphics()) {
                graphics.MeasureString(Properties.Resources.connectedMessage, Description.Font);
            }
            // Equal left and right margins center a label that is narrower than the panel; a panel
            // 400 wide with a label 300 wide gives 50 on each side. A label as wide as the panel
            // or wider keeps its old margin.
            if (Description.Width < Width) {
                Description.Margin = new Padding((this.Width - Description.Width) / 2, 0, (this.Width - Description.Width) / 2, 0);
            }

            NavigationButtons["Next"].Enabled = true;
        }

        /// <summary>
        /// Checks for driver recognition.
        /// <see cref="SyranexPanel.OnContextChanged(object, ContextChangedEventArgs)"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnContextChanged(object sender, ContextChangedEventArgs e) {
            base.OnContextChanged(sender, e);

            switch (e.KeyChanged) {
                case "DriverExists":
                    // The comparison is exact and case-sensitive, so "true" or "False" do not
                    // count as connected, and a null e.NewValue would throw here.
                    if (e.NewValue.Equals("True")) {
                        Connected();
                    }
                    break;
            }
        }
        #endregion
    }
}
