/*
 * Builds the licence page of the installer. It shows the agreement in a read-only rich text box,
 * offers a print icon that saves the agreement to an .rtf file, and has a checkbox that controls
 * the "Yes" and "No" navigation buttons. InitGUI adds the heading row, the bordered text box and
 * the checkbox to TopDownPanel. InitControls disables both buttons, and the checkbox handler turns
 * them back on. License.licenseBody feeds both the text box and the saved file.
 */
using System.Drawing;

using System.IO;
using System.Text;
using System.Windows.Forms;
using WindowsSyranexInstaller.Properties;
using WindowsSyranexInstaller.src.com.SyriNia.Assets;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes
{
    /// <summary>
    /// CaptureDataAgreementPanel is a panel for the Capture Data Agreement page in the installer
    /// </summary>
    internal class CaptureDataAgreementPanel : SyranexPanel
    {
        /// <summary>
        /// Gets the License Agreement Checkbox
        /// </summary>
        /// <value>
        /// Checkbox for the License Agreement
        /// </value>
        public CheckBox AgreeLicenseCheckBox { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CaptureDataAgreementPanel"/> class.
        /// </summary>
        /// <param name="context"><see cref="StepContext{TKey, TValue}"/> context that will be used to set the Panel up</param>
        /// <param name="logger"><see cref="ILogger"/> logger that this Panel will use for any print statements/logging</param>
        public CaptureDataAgreementPanel(StepContext<string, string> context, ILogger logger) : base(context, logger)
        {
        }

        public override void InitGUI()
        {
            // Base setup runs first. The controls below are then added to TopDownPanel in this
            // order: heading, bordered licence box, checkbox.
            base.InitGUI();

            this.SetTitle(Resources.captureDataTitle);
            this.SetDescription(Resources.captureDataUsageDescription, 15, ContentAlignment.TopLeft);
            this.SetBackdropIcon(global::com.SyriNia.Utils.AssetUtils.GetStream("insights_black_48dp.png"), Theme.BackdropIconColor, new Size(300, 300));

            // The heading row is a fixed 20 px high and 25 px narrower than TopDownPanel. It holds
            // the title label and then the print icon.
            FlowLayoutPanel licenseHeading = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.LeftToRight,
                AutoSize = false,
                Size = new Size(TopDownPanel.Width - 25, 20),
            };            

            Label licenseSummary = new Label();
            licenseSummary.Text = Resources.licenseAgreementTitle;
            licenseSummary.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            licenseSummary.Margin = new Padding(15, 0, 15, 0);
            licenseSummary.Padding = Padding.Empty;
            licenseSummary.AutoSize = true;
            licenseHeading.Controls.Add(licenseSummary);

            // The icon comes from an embedded asset stream. It is recoloured first and then shrunk
            // to 20×20 so it matches the PictureBox that shows it.
            Image PrintIcon = Image.FromStream(global::com.SyriNia.Utils.AssetUtils.GetStream("baseline_print_black_48dp.png"));
            PrintIcon = RecolorImage(PrintIcon, CommonColors.SyranexBlue);
            PrintIcon = ResizeImage(PrintIcon, new Size(20, 20));

            // The left margin pushes the icon toward the right. It is the width left after the
            // label, minus 95 px more. For example, with TopDownPanel 500 px wide and the label
            // 200 px wide, the margin is 205 px.
            PictureBox PrintButton = new PictureBox
            {
                Image = PrintIcon,
                Size = new Size(20, 20),
                Margin = new Padding(TopDownPanel.Width - licenseSummary.Width - 95, 0, 0, 0)
            };

            // Clicking the icon does not print. It opens a save dialog through
            // SaveLicenseAgreement.
            PrintButton.Click += (s, e) => {
                SaveLicenseAgreement();
            };

            licenseHeading.Controls.Add(PrintButton);
            TopDownPanel.Controls.Add(licenseHeading);

            // The width is pinned to 68 px less than TopDownPanel, and the height may range from
            // 150 to 200 px. Longer text scrolls vertically.
            RichTextBox licenseContent = new RichTextBox();
            licenseContent.ReadOnly = true;
            licenseContent.MinimumSize = new Size(TopDownPanel.Width - 68, 150);
            licenseContent.MaximumSize = new Size(TopDownPanel.Width - 68, 200);
            licenseContent.BackColor = Color.White;
            licenseContent.BorderStyle = BorderStyle.None;
            licenseContent.ScrollBars = RichTextBoxScrollBars.Vertical;
            licenseContent.Multiline = true;
            licenseContent.Font = new Font("Segoe UI", 12F);
            licenseContent.Rtf = License.licenseBody;
            licenseContent.Location = new Point(2, 2);

            // Size is a struct, so growing this copy does not resize the text box. The outer panel
            // ends up 4 px larger in each direction. Because the text box sits at (2,2), a 2 px
            // strip of Theme.BorderColor shows on every side as a border.
            Size licenseContentDims = licenseContent.Size;
            licenseContentDims.Width += 4;
            licenseContentDims.Height += 4;

            Panel licensePanel = new Panel
            {
                BackColor = Theme.BorderColor,
                Margin = new Padding(20, 0, 20, 0),
                Size = licenseContentDims
            };

            licensePanel.Controls.Add(licenseContent);
            TopDownPanel.Controls.Add(licensePanel);

            AgreeLicenseCheckBox = new CheckBox();
            AgreeLicenseCheckBox.Font = new Font("Segoe UI", 12F);
            AgreeLicenseCheckBox.Text = Resources.licenseAgreementInputText;
            AgreeLicenseCheckBox.Width = this.Width - 25;
            // The height is the measured text height in the checkbox font plus 4 px. The width is
            // based on this.Width, not TopDownPanel.Width.
            AgreeLicenseCheckBox.Height = TextRenderer.MeasureText(AgreeLicenseCheckBox.Text, AgreeLicenseCheckBox.Font).Height + 4;
            AgreeLicenseCheckBox.CheckedChanged += (s, e) => {
                LicenseAgreeCheckBoxChanged();
            };
            AgreeLicenseCheckBox.Padding = Padding.Empty;
            AgreeLicenseCheckBox.Margin = new Padding(20, 0, 20, 0);
            TopDownPanel.Controls.Add(AgreeLicenseCheckBox);
        }

        public override void InitControls()
        {
            base.InitControls();

            // Both answer buttons start disabled until the box is ticked. "No" also gets a muted
            // colour, which LicenseAgreeCheckBoxChanged never resets.
            NavigationButtons["Yes"].Enabled = false;
            NavigationButtons["No"].Enabled = false;
            NavigationButtons["No"].ForeColor = Theme.MutedForeground;
        }
        private void LicenseAgreeCheckBoxChanged()
        {
            // Both buttons follow Checked, so unticking disables them again. Neither answer can be
            // chosen while the box is clear.
            NavigationButtons["Yes"].Enabled = AgreeLicenseCheckBox.Checked;
            NavigationButtons["No"].Enabled = AgreeLicenseCheckBox.Checked;
        }

        private void SaveLicenseAgreement()
        {
            SaveFileDialog save = new SaveFileDialog();
            save.Filter = "Rich Text Format|*.rtf";
            // Cancelling the dialog leaves FileName empty. The empty-name test below is what skips
            // writing in that case.
            save.ShowDialog();

            if (save.FileName != "")
            {
                // OpenFile creates or overwrites the chosen file. The RTF markup is written as
                // UTF-8 bytes, exactly as the text box received it.
                Stream fileStream = save.OpenFile();
                byte[] licenseBytes = Encoding.UTF8.GetBytes(License.licenseBody);

                fileStream.Write(licenseBytes, 0, licenseBytes.Length);
                fileStream.Close();
            }
        }
    }
}
