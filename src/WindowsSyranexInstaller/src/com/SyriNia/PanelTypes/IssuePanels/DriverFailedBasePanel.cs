/*
 * Base layout for driver-failure screens: a red warning icon in a left column a fifth of the panel
 * wide, beside TopDownPanel pinned to four fifths of the panel's width and height. Subclasses call
 * base.InitGUI first and then fill TopDownPanel. They use AddSupportLink for lines that end in a
 * clickable address, which is handed to OpenLink on click.
 */
using System.Drawing;
using System.Windows.Forms;
using com.SyriNia.Utils;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.IssuePanels
{
    class DriverFailedBasePanel : SyranexPanel
    {
        public DriverFailedBasePanel(StepContext<string, string> context, ILogger logger): base(context, logger)
        {
        }

        public override void InitGUI()
        {
            base.InitGUI();
            FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel();
            flowLayoutPanel.FlowDirection = FlowDirection.LeftToRight;
            flowLayoutPanel.Size = this.TopDownPanel.Size;
            FlowLayoutPanel leftSideFlowLayoutPanel = new FlowLayoutPanel();
            leftSideFlowLayoutPanel.FlowDirection = FlowDirection.TopDown;
            leftSideFlowLayoutPanel.Width = this.Width / 5;
            leftSideFlowLayoutPanel.Height = this.TopDownPanel.Height;
            leftSideFlowLayoutPanel.Margin = new Padding(0, 0, 0, 0);
            System.Drawing.Image icon = System.Drawing.Image.FromStream(global::com.SyriNia.Utils.AssetUtils.GetStream("baseline_warning_black_48dp.png"));
            icon = RecolorImage(icon, Color.Red);
            PictureBox pictureBox = new PictureBox();
            pictureBox.Image = icon;
            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            // The icon is square at the column width minus 32, so a 120-wide column gives an 88x88
            // icon.
            pictureBox.Size = new Size(leftSideFlowLayoutPanel.Width - 32, leftSideFlowLayoutPanel.Width - 32);
            pictureBox.Margin = new Padding(8, 8, 0, 0);
            pictureBox.Show();
            leftSideFlowLayoutPanel.Controls.Add(pictureBox);
            this.TopDownPanel.MinimumSize = new Size(this.Width * 4 / 5, 4 * this.Height / 5);
            this.TopDownPanel.MaximumSize = new Size(this.Width * 4 / 5, 4 * this.Height / 5);
            // Horizontal scrolling is switched off and AutoScroll turned on, so content taller
            // than the pinned height scrolls vertically.
            TopDownPanel.HorizontalScroll.Enabled = false;
            TopDownPanel.HorizontalScroll.Visible = false;
            TopDownPanel.HorizontalScroll.Maximum = 0;
            TopDownPanel.AutoScroll = true;
            flowLayoutPanel.Controls.Add(leftSideFlowLayoutPanel);
            // TopDownPanel sits to the right of the icon column, and the row becomes this panel's
            // content.
            flowLayoutPanel.Controls.Add(this.TopDownPanel);
            this.Controls.Remove(this.TopDownPanel);
            this.Controls.Add(flowLayoutPanel);
        }

        /// <summary>
        /// Appends a LinkLabel whose text is text followed by link. When url is non-empty, only the
        /// link part is clickable and a click passes url to OpenLink. An empty url gives a plain
        /// label with an empty link area. The label is returned so callers can adjust it.
        /// </summary>
        protected LinkLabel AddSupportLink(string text, string link, string url)
        {
            text += link;
            LinkLabel linkLabel = new LinkLabel
            {
                Text = text,
                Font = new Font("Segoe UI", 12f, System.Drawing.FontStyle.Bold),
                AutoSize = true,
            };
            if (!string.IsNullOrEmpty(url))
            {
                // The char offset from IndexOf is turned into the number of text elements before
                // it. For a prefix "Help: " every char is its own element, so offset 6 stays 6. A
                // two-char surrogate pair in the prefix would turn an offset of 10 into 9. An
                // offset that starts no element is left unchanged.
                var enumerator = System.Globalization.StringInfo.GetTextElementEnumerator(text);
                int index = text.IndexOf(link);
                if (index > -1 && index + link.Length <= text.Length)
                {
                    int elementIndex = 0;
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.ElementIndex == index)
                        {
                            index = elementIndex;
                            break;
                        }
                        elementIndex++;
                    }
                    // The area's length is the link's length in chars.
                    linkLabel.LinkArea = new LinkArea(index, link.Length);
                    // The handler captures url for this label only.
                    linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler((object sender, LinkLabelLinkClickedEventArgs eventArgs) =>
                    {
                        this.OpenLink(url);
                    });
                }
                else
                {
                    linkLabel.LinkArea = new LinkArea(0, 0);
                }
            } else
            {
                linkLabel.LinkArea = new LinkArea(0, 0);
            }
            this.TopDownPanel.Controls.Add(linkLabel);
            return linkLabel;
        }
    }

}
