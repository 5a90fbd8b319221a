/*
 * Builds an instructions page for connecting a printer by USB or Wi-Fi. Driver configuration
 * decides what it shows, and StepContext changes drive its navigation buttons. InitGUI stacks
 * labels and icon-with-text rows inside InfoPanel, shows or hides the USB and Wi-Fi parts from the
 * PrinterHasUSB and PrinterHasWiFi values, and appends a hidden connection-change warning.
 * InitControls starts the buttons in their no-connection state. After that, OnContextChanged
 * handles two keys. "ConnectionType" picks which of the "USB" and "Network" buttons is visible and
 * enabled, and "DisplayUSBWarning" toggles the warning.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WindowsSyranexInstaller.Properties;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;
using static WindowsSyranexInstaller.src.com.SyriNia.StepLogic.ContextConsts;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes
{
    internal class ConnectPrinterInstructionsPanel : SyranexPanel
    {
        /// <summary>
        /// Gets or sets the panel that contains the Warning Messages
        /// </summary>
        /// <value>
        /// Warning Messages Panel
        /// </value>
        public FlowLayoutPanel InfoPanel { get; protected set; }

        /// <summary>
        /// Gets or sets the Usb label.
        /// </summary>
        /// <value>
        /// The Usb label.
        /// </value>
        public FormattedLabel USBLabel { get; protected set; }

        /// <summary>
        /// Gets or sets the wi fi label.
        /// </summary>
        /// <value>
        /// The wi fi label.
        /// </value>
        public FormattedLabel WiFiLabel { get; protected set; }

        /// <summary>
        /// Gets or sets the same network info.
        /// </summary>
        /// <value>
        /// The same network info.
        /// </value>
        public FlowLayoutPanel InfoSameNetwork { get; protected set; }

        /// <summary>
        /// Gets or sets the usb warning.
        /// </summary>
        /// <value>
        /// The usb warning.
        /// </value>
        public FlowLayoutPanel USBWarning { get; protected set; }

        /// <summary>
        /// Every label on this page shares this single Font instance.
        /// </summary>
        private Font normalFont = new Font("Segoe UI", 12F, FontStyle.Regular);

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectPrinterInstructionsPanel"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="logger">The logger.</param>
        public ConnectPrinterInstructionsPanel(StepContext<string, string> context, ILogger logger) : base(context, logger)
        {
        }

        /// <summary>
        /// Initializes the GUI.
        /// </summary>
        public override void InitGUI()
        {
            base.InitGUI();
            
            this.SetTitle(Resources.connectPrinterTitle);

            // Equal minimum and maximum widths pin InfoPanel to Width − 80. A maximum height of 0
            // sets no height limit, so AutoSize lets it grow downward as rows are added. The 40 px
            // side margins centre it within Width.
            InfoPanel = new FlowLayoutPanel();
            InfoPanel.Dock = DockStyle.None;
            InfoPanel.AutoSize = true;
            InfoPanel.MinimumSize = new Size(Width - 80, 20);
            InfoPanel.MaximumSize = new Size(Width - 80, 0);
            InfoPanel.Margin = new Padding(40, 0, 40, 0);

            // The trailing " \n" adds a blank line after the text. A maximum width with height 0
            // makes the text wrap at Width − 80 and grow in height instead.
            USBLabel = new FormattedLabel()
            {
                Text = Resources.forUSB + " \n",
                AutoSize = true,
                MaximumSize = new Size(Width - 80, 0),
                Margin = new Padding(0, 5, 0, 5),
                Font = normalFont

            };
            InfoPanel.Controls.Add(USBLabel);

            // Layout is held until the ResumeLayout near the end of InitGUI, so the rows added in
            // between are arranged in one pass.
            InfoPanel.SuspendLayout();
            // Only an exact "Keyboard" value selects the keyboard wording. Any other value,
            // including null, selects the touchscreen wording.
            string inputType = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("InputType");
            string wiFiString = inputType == "Keyboard" ? Resources.forWiFi_Keyboard : Resources.forWiFi_Touchscreen;
            WiFiLabel = new FormattedLabel()
            {
                Text = wiFiString + " \n",
                AutoSize = true,
                MaximumSize = new Size(Width - 80, 0),
                Margin = new Padding(0, 5, 0, 5),
                Font = normalFont
            };
            InfoPanel.Controls.Add(WiFiLabel);

            // Each info row puts a 20 px icon beside its text. The text is limited to Width − 210,
            // which leaves room for the icon and margins inside a row of Width − 80.
            InfoSameNetwork = new FlowLayoutPanel()
            {
                FlowDirection = FlowDirection.LeftToRight,
                AutoSize = true,
                MinimumSize = new Size(Width - 80, 0),
                MaximumSize = new Size(Width - 80, 0),
                Margin = new Padding(0, 5, 0, 5),

            };
            PictureBox infoPictureSameNetwork = new PictureBox
            {
                Image = Image.FromStream(global::com.SyriNia.Utils.AssetUtils.GetStream("baseline_info_black_48dp.png")),
                SizeMode = PictureBoxSizeMode.Zoom,
                Size = new Size(20, 20)
            };
            infoPictureSameNetwork.Show();
            // This local label differs only in case from the InfoSameNetwork property. The
            // property holds the whole row; this local holds just the text inside it.
            FormattedLabel infoSameNetwork = new FormattedLabel
            {
                Text = Resources.infoConnectSameNetwork,
                AutoSize = true,
                Margin = new Padding(0, 6, 0, 0),
                MinimumSize = new Size(Width - 210, 40),
                MaximumSize = new Size(Width - 210, 0),
                Font = normalFont,
            };
            InfoSameNetwork.Controls.Add(infoPictureSameNetwork);
            InfoSameNetwork.Controls.Add(infoSameNetwork);

            InfoPanel.Controls.Add(InfoSameNetwork);

            // GrowOnly lets this row grow to fit wrapped text but never shrink back afterwards.
            FlowLayoutPanel infoAutoDetectContinueOnError = new FlowLayoutPanel()
            {
                FlowDirection = FlowDirection.LeftToRight,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                MinimumSize = new Size(Width - 80, 0),
                MaximumSize = new Size(Width - 80, 0),
                Margin = new Padding(0, 5, 0, 5),
            };

            PictureBox infoPictureAutoDetectContinueOnError = new PictureBox
            {
                Image = Image.FromStream(global::com.SyriNia.Utils.AssetUtils.GetStream("baseline_info_black_48dp.png")),
                SizeMode = PictureBoxSizeMode.Zoom,
                Size = new Size(20, 20)
            };
            infoPictureAutoDetectContinueOnError.Show();
            FormattedLabel infoAutoDetection = new FormattedLabel
            {
                Text = Resources.infoAutoDetection,
                AutoSize = true,
                MinimumSize = new Size(Width - 210, 40),
                MaximumSize = new Size(Width - 210, 0),
                Font = normalFont,

            };

            infoAutoDetectContinueOnError.Controls.Add(infoPictureAutoDetectContinueOnError);
            infoAutoDetectContinueOnError.Controls.Add(infoAutoDetection);
            InfoPanel.Controls.Add(infoAutoDetectContinueOnError);

            // This call must come after InfoPanel exists, because it adds the hidden warning there
            // as the last row.
            this.InitUSBWarning();

            // A null value, or any value other than an exact "True", hides the Wi-Fi parts.
            if (CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PrinterHasWiFi") != null
                && CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PrinterHasWiFi").Equals("True"))
            {
                this.UpdatePrinterHasWiFi(true);
            }
            else
            {
                this.UpdatePrinterHasWiFi(false);
            }

            // The same rule applies here: only an exact "True" shows the USB instructions.
            if (CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PrinterHasUSB") != null
               && CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PrinterHasUSB").Equals("True"))
            {
                this.UpdatePrinterHasUSB(true);
            }
            else
            {
                this.UpdatePrinterHasUSB(false);
            }

            // The batched rows are laid out here, and then the finished InfoPanel is added to the
            // page.
            InfoPanel.ResumeLayout();
            TopDownPanel.Controls.Add(InfoPanel);
        }

        /// <summary>
        /// Initializes the controls.
        /// </summary>
        public override void InitControls()
        {
            base.InitControls();
            // "None" matches neither known type, so the default branch runs. USB is shown but
            // disabled, Network is hidden, and the step progress is left unchanged.
            UpdateButton("None");
        }

        /// <summary>
        /// Inits the usb warning.
        /// </summary>
        public void InitUSBWarning()
        {
            // Builds the same icon-with-text row layout as the other info rows. Each call adds a
            // new row to InfoPanel, and USBWarning refers only to the newest one. The row is
            // hidden right away, so it appears only when DisplayUSBWarning turns it on.
            this.USBWarning = new FlowLayoutPanel()
            {
                FlowDirection = FlowDirection.LeftToRight,
                AutoSize = true,
                MinimumSize = new Size(Width - 80, 0),
                MaximumSize = new Size(Width - 80, 0),
                Margin = new Padding(0, 5, 0, 5),
                        
            };
            PictureBox infoPictureUsbWarning = new PictureBox
            {
                Image = Image.FromStream(global::com.SyriNia.Utils.AssetUtils.GetStream("baseline_info_black_48dp.png")),
                SizeMode = PictureBoxSizeMode.Zoom,
                Size = new Size(20, 20)
            };
            infoPictureUsbWarning.Show();
            FormattedLabel infoUsbWarning = new FormattedLabel
            {
                Text = Resources.changeConnectionWarning,
                AutoSize = true,
                MinimumSize = new Size(Width - 210, 40),
                MaximumSize = new Size(Width - 210, 0),
                Font = normalFont,
            };
            this.USBWarning.Controls.Add(infoPictureUsbWarning);
            this.USBWarning.Controls.Add(infoUsbWarning);
            this.InfoPanel.SuspendLayout();
            this.InfoPanel.Controls.Add(this.USBWarning);
            this.InfoPanel.ResumeLayout();
            this.USBWarning.Hide();
        }

        /// <summary>
        /// Updates the usb warning.
        /// </summary>
        /// <param name="displayUSBWarning">if set to <c>true</c> [display usb warning].</param>
        private void UpdateUSBWarning(bool displayUSBWarning)
        {
            // Only Show or Hide is toggled. Because a FlowLayoutPanel skips hidden controls, the
            // rows below move up or down as the warning appears or disappears.
            if (displayUSBWarning)
            {
                this.USBWarning.Show();
            }
            else
            {
                this.USBWarning.Hide();
            }
        }

        private void UpdatePrinterHasUSB(bool printerHasUSB)
        {
            // Hiding the USB label lets the Wi-Fi text and the info rows move up into its space.
            if (printerHasUSB)
            {
                this.USBLabel.Show();
            }
            else
            {
                this.USBLabel.Hide();
            }
        }

        private void UpdatePrinterHasWiFi(bool printerHasWiFi)
        {
            // The Wi-Fi instructions and the same-network note are always shown or hidden
            // together.
            if (printerHasWiFi)
            {
                this.WiFiLabel.Show();
                this.InfoSameNetwork.Show();
            }
            else
            {
                this.WiFiLabel.Hide();
                this.InfoSameNetwork.Hide();
            }
        }

        public override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            base.OnContextChanged(sender, e);

            // These keys are plain strings rather than ContextConsts values. For the warning, only
            // an exact "True" shows it; any other value hides it.
            switch (e.KeyChanged)
            {
                case "ConnectionType":
                    UpdateButton(e.NewValue);
                    break;
                case "DisplayUSBWarning":
                    UpdateUSBWarning(e.NewValue == "True");
                    break;
            }
        }

        private void UpdateButton(string connectionType)
        {
            switch (connectionType)
            {
                // Both known connection types show and enable their own button, hide the other
                // one, and set step progress to half.
                case "USB":
                    NavigationButtons["Network"].Hide();
                    NavigationButtons["USB"].Show();
                    NavigationButtons["USB"].Enabled = true;
                    this.SetStepProgressBar(.50f);
                    break;
                case "Network":
                    NavigationButtons["USB"].Hide();
                    NavigationButtons["Network"].Show();
                    NavigationButtons["Network"].Enabled = true;
                    this.SetStepProgressBar(.50f);
                    break;
                // Any other value, including the "None" passed by InitControls, shows the USB
                // button but disabled.
                default:
                    NavigationButtons["Network"].Hide();
                    NavigationButtons["USB"].Show();
                    NavigationButtons["USB"].Enabled = false;
                    break;
            }
        }
    }
}
