/*
 * Builds the introductory screen shown before installation: a narrow left column holding a USB
 * warning image, and the standard titled content panel to its right with two info rows. Each info
 * row is an icon beside wrapped resource text. The base setup runs first because every size here
 * is derived from TopDownPanel and from this panel's own Width and Height. At the end TopDownPanel
 * is reparented into a left-to-right flow container, which then takes its place among this panel's
 * controls.
 */
using com.SyriNia.Utils;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.UI.Constants;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes
{
    class BeginInfoPanel : SyranexPanel
    {
        public BeginInfoPanel(StepContext<string, string> context, ILogger logger) : base(context, logger) { }

        public override void InitGUI()
        {
            base.InitGUI();

            var imagePanel = new FlowLayoutPanel();
            imagePanel.FlowDirection = FlowDirection.LeftToRight;
            imagePanel.Size = TopDownPanel.Size;

            var usbPanel = new FlowLayoutPanel();
            usbPanel.FlowDirection = FlowDirection.TopDown;
            // The image column takes a fifth of the panel width, and TopDownPanel is later pinned
            // to the other four fifths. For example, Width 800 gives a 160-wide column and a
            // 640-wide content panel.
            usbPanel.Width = Width / 5;
            usbPanel.Height = TopDownPanel.Height;
            usbPanel.Margin = Padding.Empty;

            var usbWarningImage = Image.FromStream(AssetUtils.GetStream("usb_warning.png"));
            var usbWarningPicture = new PictureBox();
            usbWarningPicture.Image = usbWarningImage;
            usbWarningPicture.SizeMode = PictureBoxSizeMode.Zoom;
            // The picture is square: the column width minus DefaultPadding on both sides, so it
            // fits inside the column alongside its left and top margin.
            usbWarningPicture.Size = new Size(usbPanel.Width - Constants.DefaultPadding*2, usbPanel.Width - Constants.DefaultPadding*2);
            usbWarningPicture.Margin = new Padding(Constants.DefaultPadding,Constants.DefaultPadding,0,0);
            usbWarningPicture.Show();
            usbPanel.Controls.Add(usbWarningPicture);

            imagePanel.Controls.Add(usbPanel);
            // Setting the minimum and maximum to the same value pins TopDownPanel at four fifths
            // of each dimension. The row heights and label widths below read its size after this
            // line, so this step must come before them.
            TopDownPanel.MinimumSize = new Size(4 * Width / 5, 4 * Height / 5);
            TopDownPanel.MaximumSize = new Size(4 * Width / 5, 4 * Height / 5);

            SetTitle(WindowsSyranexInstaller.Properties.Resources.beforeWeBegin).TextAlign = ContentAlignment.TopLeft;

            var usbWarningRow = new FlowLayoutPanel();
            usbWarningRow.FlowDirection = FlowDirection.LeftToRight;
            usbWarningRow.Width = Width;
            // Continuing the example, a Height of 600 makes TopDownPanel 480 high, so each warning
            // row is 60 high.
            usbWarningRow.Height = TopDownPanel.Height / 8;

            var usbWarningIcon = new PictureBox();
            usbWarningIcon.Image = Image.FromStream(AssetUtils.GetStream("baseline_info_black_48dp.png"));
            usbWarningIcon.SizeMode = PictureBoxSizeMode.Zoom;
            usbWarningIcon.Size = new Size(20,20);
            usbWarningIcon.Show();
            

            var usbWarningText = new Label() {AutoSize = true };
            usbWarningText.Text = WindowsSyranexInstaller.Properties.Resources.usbWarning;
            // A maximum height of 0 leaves the height unbounded, so the auto-sized label wraps at
            // three quarters of the content width instead of widening. In the example that is 480
            // of 640.
            usbWarningText.MaximumSize = new Size(TopDownPanel.Width * 3 / 4, 0);

            usbWarningRow.Controls.Add(usbWarningIcon);
            usbWarningRow.Controls.Add(usbWarningText);

            TopDownPanel.Controls.Add(usbWarningRow);


            var inputWarningRow = new FlowLayoutPanel();
            inputWarningRow.FlowDirection = FlowDirection.LeftToRight;
            inputWarningRow.Width = Width;
            inputWarningRow.Height = TopDownPanel.Height / 8;

            var inputWarningIcon = new PictureBox();
            inputWarningIcon.Image = Image.FromStream(AssetUtils.GetStream("baseline_info_black_48dp.png"));
            inputWarningIcon.SizeMode = PictureBoxSizeMode.Zoom;
            inputWarningIcon.Size = new Size(20, 20);
            inputWarningIcon.Show();


            var inputWarningText = new Label() { AutoSize = true };
            inputWarningText.Text = WindowsSyranexInstaller.Properties.Resources.windowsInputWarning;
            inputWarningText.MaximumSize = new Size(TopDownPanel.Width * 3 / 4, 0);

            inputWarningRow.Controls.Add(inputWarningIcon);
            inputWarningRow.Controls.Add(inputWarningText);

            TopDownPanel.Controls.Add(inputWarningRow);
            // TopDownPanel is added after the image column, so the left-to-right flow places it to
            // the column's right.
            imagePanel.Controls.Add(TopDownPanel);
            Controls.Remove(TopDownPanel);
            Controls.Add(imagePanel);
        }
    }
}
