/*
 * Shows a waiting page while a network port is being opened, then switches to a connected state.
 * InitControls disables Next. OnContextChanged watches the shared StepContext. When
 * NetworkPortOpened changes to "True", Connected replaces the sync image with a green check, swaps
 * the description text and enables Next.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WindowsSyranexInstaller.Properties;
using WindowsSyranexInstaller.src.com.SyriNia.Assets;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using static WindowsSyranexInstaller.src.com.SyriNia.StepLogic.ContextConsts;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes
{
    internal class ConnectNetworkPanel : SyranexPanel
    {
        public LinkLabel Description { get; protected set; }

        public PictureBox Picture { get; protected set; }

        public ConnectNetworkPanel(StepContext<string, string> context, ILogger logger) : base(context, logger)
        {
        }

        public override void InitGUI()
        {
            base.InitGUI();

            this.SetTitle(Resources.networkConnectionsTitle);

            Description = this.SetDescription(Resources.connectingToNetworkDescription);
            Picture = this.AddImage(global::com.SyriNia.Utils.AssetUtils.GetStream("sync_black_48dp.png"), new Size(Width, 150), CommonColors.SyranexBlue);
        }

        public override void InitControls()
        {
            base.InitControls();
            NavigationButtons["Next"].Enabled = false;
        }

        private void Connected()
        {
            Image icon = Image.FromStream(global::com.SyriNia.Utils.AssetUtils.GetStream("check_circle_black_48dp.png"));
            icon = RecolorImage(icon, Color.Green);
            Picture.Image = icon;
            Description.Text = Resources.connectedMessage;
            // Only a label narrower than the panel is centred. Each side gets half the spare
            // width; for example, a panel 600 px wide and a label 400 px wide give 100 px on each
            // side.
            if (Description.Width < this.Width)
            {
                Description.Margin = new Padding((this.Width - Description.Width) / 2, 0, (this.Width - Description.Width) / 2, 0);
            }
            NavigationButtons["Next"].Enabled = true;
        }

        public override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            base.OnContextChanged(sender, e);

            // Keys other than NetworkPortOpened are ignored. The value must equal "True" exactly,
            // with matching case, so "true" or any other value keeps the page waiting.
            switch (e.KeyChanged)
            {
                case ContextConsts.NetworkPortOpened:
                    if (e.NewValue.Equals("True")){
                        Connected();
                    }
                    break;
            }
        }
    }
}
