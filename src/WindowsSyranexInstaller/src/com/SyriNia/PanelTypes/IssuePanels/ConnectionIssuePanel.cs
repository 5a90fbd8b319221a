/*
 * Shows a connection-problem screen with a goldenrod warning icon in a narrow left column beside
 * TopDownPanel, which holds the title and description. The layout matches DriverFailedBasePanel
 * except for the icon color and that TopDownPanel is not made scrollable. The Retry navigation
 * button is hidden when the step context holds DisplayRetryButton as "False". That is checked once
 * when controls are built and again whenever that key changes.
 */
using System.Drawing;
using System.Windows.Forms;
using com.SyriNia.Utils;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.IssuePanels
{
    class ConnectionIssuePanel : SyranexPanel
    {
        public ConnectionIssuePanel(StepContext<string, string> context, ILogger logger): base(context, logger)
        {
        }

        public override void InitGUI()
        {
            base.InitGUI();
            // The row runs left to right: first the icon column, then TopDownPanel moved in from
            // the panel itself. A 600x400 panel, for example, gives a 120-wide column, an 88x88
            // icon and a 480x320 TopDownPanel.
            FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel();
            flowLayoutPanel.FlowDirection = FlowDirection.LeftToRight;
            flowLayoutPanel.Size = this.TopDownPanel.Size;
            FlowLayoutPanel leftSideFlowLayoutPanel = new FlowLayoutPanel();
            leftSideFlowLayoutPanel.FlowDirection = FlowDirection.TopDown;
            leftSideFlowLayoutPanel.Width = this.Width / 5;
            leftSideFlowLayoutPanel.Height = this.TopDownPanel.Height;
            leftSideFlowLayoutPanel.Margin = new Padding(0, 0, 0, 0);
            System.Drawing.Image icon = System.Drawing.Image.FromStream(global::com.SyriNia.Utils.AssetUtils.GetStream("baseline_warning_black_48dp.png"));
            icon = RecolorImage(icon, Color.Goldenrod);
            PictureBox pictureBox = new PictureBox();
            pictureBox.Image = icon;
            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox.Size = new Size(leftSideFlowLayoutPanel.Width - 32, leftSideFlowLayoutPanel.Width - 32);
            pictureBox.Margin = new Padding(8, 8, 0, 0);
            pictureBox.Show();
            leftSideFlowLayoutPanel.Controls.Add(pictureBox);
            flowLayoutPanel.Controls.Add(leftSideFlowLayoutPanel);
            // Equal minimum and maximum sizes pin TopDownPanel to four fifths of the panel's width
            // and height.
            this.TopDownPanel.MinimumSize = new Size(this.Width * 4 / 5, 4 * this.Height / 5);
            this.TopDownPanel.MaximumSize = new Size(this.Width * 4 / 5, 4 * this.Height / 5);

            SetTitle(Properties.Resources.connectionIssueTitle)
                .TextAlign = ContentAlignment.TopLeft;
            var description = SetDescription(Properties.Resources.connectionIssueDescription, 0, ContentAlignment.TopLeft, "", "");
            description.MaximumSize = this.TopDownPanel.Size;
            // A 10 pixel left margin keeps the text off the icon column, and 20 on the right keeps
            // it inside the pinned width.
            description.Margin = new Padding(10, 0, 20, 0);
            // TopDownPanel is placed in the row only after its title and description are set.
            flowLayoutPanel.Controls.Add(this.TopDownPanel);
            this.Controls.Remove(this.TopDownPanel);
            this.Controls.Add(flowLayoutPanel);
        }

        public override void InitControls()
        {
            // Runs after base.InitControls, so the Retry lookup sees what the base has set up.
            base.InitControls();
            CheckDisplayRetryButton();
        }

        private void CheckDisplayRetryButton()
        {
            // Only the exact string "False" hides the button; a missing key or any other value
            // leaves it as it is, and nothing here shows it again.
            if (this.Context.ContainsKey(ContextConsts.DisplayRetryButton) && this.Context[ContextConsts.DisplayRetryButton] == "False")
            {
                this.NavigationButtons["Retry"].Hide();
            }
        }
        public override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            base.OnContextChanged(sender, e);
            // Changes to other keys are ignored.
            if (e.KeyChanged == ContextConsts.DisplayRetryButton)
            {
                CheckDisplayRetryButton();
            }
        }
    }
}
