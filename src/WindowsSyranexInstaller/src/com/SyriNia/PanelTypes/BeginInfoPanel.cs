using com.SyriNia.Utils;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.UI.Constants;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes
{
    /// <summary>
    /// Puts the USB warning image in a left column one fifth of the width. The title and warnings
    /// panel takes the remaining four fifths.
    /// </summary>
    class BeginInfoPanel : SyranexPanel
    {
        public BeginInfoPanel(StepContext<string, string> context, ILogger logger) : base(context, logger) { }

        public override void InitGUI()
        {
            base.InitGUI();

            // This takes TopDownPanel's size as it is before the resize below.
            var imagePanel = new FlowLayoutPanel();
            imagePanel.FlowDirection = FlowDirection.LeftToRight;
            imagePanel.Size = TopDownPanel.Size;

            var usbPanel = new FlowLayoutPanel();
            usbPanel.FlowDirection = FlowDirection.TopDown;
            usbPanel.Width = Width / 5;
            usbPanel.Height = TopDownPanel.Height;
            usbPanel.Margin = Padding.Empty;

            // Image.FromStream needs its stream to stay open for as long as the image is used.
            var img = Image.FromStream(AssetUtils.GetStream("usb_warning.png"));
            var pic = new PictureBox();
            pic.Image = img;
            pic.SizeMode = PictureBoxSizeMode.Zoom;
            // The image is square and inset by the padding. For example, a width of 500 and
            // padding of 10 give a 100 px column and an 80×80 image.
            pic.Size = new Size(usbPanel.Width - Constants.DefaultPadding*2, usbPanel.Width - Constants.DefaultPadding*2);
            pic.Margin = new Padding(Constants.DefaultPadding,Constants.DefaultPadding,0,0);
            pic.Show();
            usbPanel.Controls.Add(pic);

            imagePanel.Controls.Add(usbPanel);
            // Equal minimum and maximum sizes fix the panel's size. For example, 500×400 gives
            // 400×320.
            TopDownPanel.MinimumSize = new Size(4 * Width / 5, 4 * Height / 5);
            TopDownPanel.MaximumSize = new Size(4 * Width / 5, 4 * Height / 5);

            SetTitle(WindowsSyranexInstaller.Properties.Resources.beforeWeBegin).TextAlign = ContentAlignment.TopLeft;

            var panel1 = new FlowLayoutPanel();
            panel1.FlowDirection = FlowDirection.LeftToRight;
            panel1.Width = Width;
            // Each warning row is an eighth of the resized panel height, so 40 px for a 320 px
            // panel.
            panel1.Height = TopDownPanel.Height / 8;

            var pb1 = new PictureBox();
            pb1.Image = Image.FromStream(AssetUtils.GetStream("baseline_info_black_48dp.png"));
            pb1.SizeMode = PictureBoxSizeMode.Zoom;
            pb1.Size = new Size(20,20);
            pb1.Show();
            

            var infoText1 = new Label() {AutoSize = true };
            infoText1.Text = WindowsSyranexInstaller.Properties.Resources.usbWarning;
            // A maximum height of 0 means no limit, so the text wraps at three quarters of the
            // panel width and grows downward.
            infoText1.MaximumSize = new Size(TopDownPanel.Width * 3 / 4, 0);

            panel1.Controls.Add(pb1);
            panel1.Controls.Add(infoText1);

            TopDownPanel.Controls.Add(panel1);


            var panel2 = new FlowLayoutPanel();
            panel2.FlowDirection = FlowDirection.LeftToRight;
            panel2.Width = Width;
            panel2.Height = TopDownPanel.Height / 8;

            var pb2 = new PictureBox();
            pb2.Image = Image.FromStream(AssetUtils.GetStream("baseline_info_black_48dp.png"));
            pb2.SizeMode = PictureBoxSizeMode.Zoom;
            pb2.Size = new Size(20, 20);
            pb2.Show();


            var infoText2 = new Label() { AutoSize = true };
            infoText2.Text = WindowsSyranexInstaller.Properties.Resources.windowsInputWarning;
            infoText2.MaximumSize = new Size(TopDownPanel.Width * 3 / 4, 0);

            panel2.Controls.Add(pb2);
            panel2.Controls.Add(infoText2);

            TopDownPanel.Controls.Add(panel2);
            // Adding TopDownPanel here moves it into the right column, beside usbPanel.
            imagePanel.Controls.Add(TopDownPanel);
            Controls.Remove(TopDownPanel);
            Controls.Add(imagePanel);
        }
    }
}
