using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using WindowsSyranexInstaller.Properties;
using WindowsSyranexInstaller.src.com.SyriNia.Assets;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes
{
    /// <summary>
    /// InstallationPanel is a panel for the installation page in the installer
    /// </summary>
    internal class InstallationPanel : SyranexPanel
    {
        /// <summary>
        /// Gets the Progress Bar
        /// </summary>
        /// <value>
        /// Progress Bar for the installation progress
        /// </value>
        public InstallationProgressBar ProgressBar { get; protected set; }

        /// <summary>
        /// Gets the Progress Bar Outline Panel.
        /// </summary>
        /// <value>
        /// Progress Bar Outline Panel
        /// </value>
        public Panel ProgressBarOutline { get; protected set; }

        /// <summary>
        /// Gets the Progress Bar percent complete text.
        /// </summary>
        /// <value>
        /// the text used to display the progress Bar progress.
        /// </value>
        public Label ProgressDescription { get; set; }

        /// <summary>
        /// Gets the Description
        /// </summary>
        /// <value>
        /// The Description Label
        /// </value>
        public LinkLabel Description { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationPanel"/> class.
        /// </summary>
        /// <param name="context"><see cref="StepContext{TKey, TValue}"/> context that will be used to set the Panel up</param>
        /// <param name="logger"><see cref="ILogger"/> logger that this Panel will use for any print statements/logging</param>
        public InstallationPanel(StepContext<string, string> context, ILogger logger) : base(context, logger)
        {
        }

        public override void InitGUI()
        {
            base.InitGUI();
            this.SetTitle(Resources.installingEllipsis);

            // Starts empty; Finish fills it in.
            this.Description = this.SetDescription("");

            this.ProgressBarOutline = new Panel()
            {
                BorderStyle = BorderStyle.FixedSingle,
                Size = new Size(Width - 80, 35),
                Margin = new Padding(40, 50, 40, 20)
            };
            this.TopDownPanel.Controls.Add(this.ProgressBarOutline);

            // Width is assigned after Size, so the bar starts 10 px wide inside the full-size
            // outline until SetProgress resizes it.
            this.ProgressBar = new InstallationProgressBar()
            {
                Size = ProgressBarOutline.Size,
                Margin = Padding.Empty,
                Width = 10
            };
            ProgressBarOutline.Controls.Add(ProgressBar);

            ProgressDescription = new Label()
            {
                Text = "0 %",
                Width = Width,
                TextAlign = ContentAlignment.TopCenter,
            };
            TopDownPanel.Controls.Add(ProgressDescription);
        }

        /// <summary>
        /// Initializes the controls.
        /// </summary>
        public override void InitControls()
        {
            base.InitControls();
            // Next stays hidden until Finish shows it, so the page cannot be left before progress
            // reaches total.
            this.NavigationButtons["Next"].Hide();
        }

        /// <summary>
        /// Sets the progress of the progress bar.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="total">The total.</param>
        public void SetProgress(float progress, float total)
        {
            // Bar width is the outline width times progress/total, rounded; e.g. a 520 px outline
            // at 130 of 260 gives 260 px. A zero or negative total gives width 0 and skips the
            // division.
            int progressBarWidth = 0;
            if (total > 0)
            {
                progressBarWidth = Convert.ToInt32(ProgressBarOutline.Width * (progress / total), CultureInfo.InvariantCulture);
            }
            this.ProgressBar.Width = progressBarWidth;

            this.ProgressDescription.Text = $"{(total > 0 ? progress * 100 / total : 0):0} %";
            // Reaching or passing total calls Finish, also when both are 0, and again on every
            // later update.
            if (progress >= total)
            {
                this.Finish();
            }
        }

        public override void OnContextChanged(object sender, Utils.ContextChangedEventArgs e)
        {
            base.OnContextChanged(sender, e);
            switch (e.KeyChanged)
            {
                // Either key redraws using the other value read back from the context, so both
                // must hold invariant-culture numbers once either changes.
                case ContextConsts.TotalInstallSize:
                    this.SetProgress(
                        float.Parse(this.Context[ContextConsts.CurrentInstallProgress], CultureInfo.InvariantCulture),
                        float.Parse(e.NewValue, CultureInfo.InvariantCulture));
                    // Update repaints at once instead of waiting for the next paint message.
                    this.Update();
                    break;
                case ContextConsts.CurrentInstallProgress:
                    this.SetProgress(
                        float.Parse(e.NewValue, CultureInfo.InvariantCulture),
                        float.Parse(this.Context[ContextConsts.TotalInstallSize], CultureInfo.InvariantCulture));
                    this.Update();
                    break;
            }
        }

        /// <summary>
        /// Shows Next, fills in the completion text with the model name, drops any link areas and
        /// centres the text by splitting the spare width.
        /// </summary>
        private void Finish()
        {
            NavigationButtons["Next"].Show();
            Description.Text = string.Format(Resources.installComplete, CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName"));
            Description.Links.Clear();
            Description.Margin = new Padding((this.Width - Description.Width) / 2, 0, (this.Width - Description.Width) / 2, 0);
        }
    }
}
