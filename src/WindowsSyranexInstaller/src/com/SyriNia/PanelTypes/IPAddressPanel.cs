using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WindowsSyranexInstaller.Properties;
using WindowsSyranexInstaller.src.com.SyriNia.Assets;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes
{
    /// <summary>
    /// IPAddressPanel is a panel for the IP address page in the installer
    /// </summary>
    internal class IPAddressPanel : SyranexPanel
    {
        /// <summary>
        /// Gets the Input field for Ethernet IP Address typing.
        /// </summary>
        /// <value>
        /// Input field for Ethernet IP Address typing.
        /// </value>
        public TextBox IPAddressInput { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IPAddressPanel"/> class.
        /// </summary>
        /// <param name="context"><see cref="StepContext{TKey, TValue}"/> context that will be used to set the Panel up</param>
        /// <param name="logger"><see cref="ILogger"/> logger that this Panel will use for any print statements/logging</param>
        public IPAddressPanel(StepContext<string, string> context, ILogger logger) : base(context, logger)
        {
        }

        public override void InitGUI()
        {
            base.InitGUI();

            this.SetTitle(Resources.ipAddressTitle);

            IPAddressInput = new TextBox()
            {
                MinimumSize = new Size(Width-80, 26),
                Font = new Font("Segoe UI", 12F),
                Margin = new Padding(40, 10, 40, 10),
                BorderStyle = BorderStyle.FixedSingle,
                Padding = new Padding(10),
                BackColor = Theme.SurfacePanel,
            };
            // Placeholder handling: grey hint text is shown while the box is empty and unfocused,
            // and cleared on focus.
            IPAddressInput.GotFocus += new EventHandler(RemoveText);
            IPAddressInput.LostFocus += new EventHandler(AddText);
            IPAddressInput.KeyDown += new KeyEventHandler(IPAddressInput_KeyDown);
            IPAddressInput.ForeColor = Theme.PlaceholderForeground;
            IPAddressInput.Text = Resources.ipAddressPlaceholder;
            TopDownPanel.Controls.Add(IPAddressInput);
        }

        /// <summary>
        /// Initializes the controls.
        /// </summary>
        public override void InitControls()
        {
            base.InitControls();

            NavigationButtons["Next"].Enabled = false;

            // Attached after InitGUI set the placeholder, so that first assignment is not
            // validated; restoring the placeholder on focus loss does run validation and disables
            // Next.
            IPAddressInput.TextChanged += new EventHandler(ValidateText);
        }

        private void RemoveText(object sender, EventArgs e)
        {
            // Text and colour must both match, so text the user typed that equals the placeholder
            // is kept.
            if (IPAddressInput.Text == Resources.ipAddressPlaceholder && IPAddressInput.ForeColor == Theme.PlaceholderForeground)
            {
                IPAddressInput.Text = "";
                IPAddressInput.ForeColor = Theme.Foreground;
            };

        }
        private void AddText(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(IPAddressInput.Text))
            {
                IPAddressInput.ForeColor = Theme.PlaceholderForeground;
                IPAddressInput.Text = Resources.ipAddressPlaceholder;
            };
        }

        /// <summary>
        /// Validates The Text in the IP Address input.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ValidateText(object sender, EventArgs e)
        {
            Regex ipCheck = new Regex("^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            if (ipCheck.IsMatch(IPAddressInput.Text))
            {
                // Each valid address is stored as typed; an invalid edit only disables Next and
                // leaves the last valid address in the context.
                this.Context[ContextConsts.SelectedDeviceIP] = IPAddressInput.Text;
                NavigationButtons["Next"].Enabled = true;
            }
            else
            {
                NavigationButtons["Next"].Enabled = false;
            }
        }

        /// <summary>
        /// Handles pressing the next button via the enter key.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void IPAddressInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter acts as Next only while Next is enabled, that is for a valid address.
            if (e.KeyCode == Keys.Return && NavigationButtons["Next"].Enabled)            {
                NavigationButtons["Next"].PerformClick();
            }
        }
    }
}
