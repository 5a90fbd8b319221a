/*
 * Shows uninstall progress as a gradient bar inside a bordered outline, with a percentage label
 * below it; the Finish button starts hidden. A context change to either CurrentInstallProgress or
 * TotalInstallSize parses the new value together with the other key's stored value and calls
 * SetProgress. SetProgress sizes the bar as a fraction of the outline width and updates the
 * percentage. Once progress reaches total, it calls Finish, which shows the Finish button and the
 * completion message naming the model.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes {
    /// <summary>
    /// Class for the UninstallPanel
    /// </summary>
    class UninstallPanel : SyranexPanel {
        #region Properties
        public InstallationProgressBar ProgressBar { get; protected set; }
        public Panel ProgressBarOutline { get; protected set; }
        public Label ProgressDescription { get; set; }
        public LinkLabel Description { get; protected set; }
        #endregion

        #region Constructors
        public UninstallPanel(StepContext<string, string> context, ILogger logger) : base(context, logger) { }
        #endregion

        #region Initialization Functions
        /// <summary>
        /// <see cref="SyranexPanel.InitGUI"/>
        /// </summary>
        public override void InitGUI() {
            base.InitGUI();
            SetTitle(string.Format(Properties.Resources.uninstallingEllipsis, CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName")));
            // Description starts empty and is filled only by Finish.
            Description = SetDescription("", 0, ContentAlignment.TopCenter);

            ProgressBarOutline = new Panel();
            ProgressBarOutline.BorderStyle = BorderStyle.FixedSingle;
            ProgressBarOutline.Size = new Size(Width - 80, 35);
            ProgressBarOutline.Margin = new Padding(40, 50, 40, 20);
            TopDownPanel.Controls.Add(ProgressBarOutline);

            ProgressBar = new InstallationProgressBar();
            // The bar takes the outline's height and starts 10 pixels wide until the first
            // SetProgress call resizes it.
            ProgressBar.Size = ProgressBarOutline.Size;
            ProgressBar.Margin = Padding.Empty;
            ProgressBar.Width = 10;
            ProgressBarOutline.Controls.Add(ProgressBar);

            ProgressDescription = new Label();
            ProgressDescription.Width = Width;
            ProgressDescription.TextAlign = ContentAlignment.TopCenter;
            TopDownPanel.Controls.Add(ProgressDescription);
        }

        /// <summary>
        /// <see cref="SyranexPanel.InitControls"/>
        /// </summary>
        public override void InitControls() {
            base.InitControls();
            NavigationButtons["Finish"].Hide();
        }

        #endregion

        #region UI Functions
        /// <summary>
        /// Sets the progress of the InstallationPanel as progress / total. Finishes the Progress when progress == total.
        /// </summary>
        /// <param name="progress">Value of the progress made</param>
        /// <param name="total">Target value of the progress.</param>
        public void SetProgress(float progress, float total) {
            int width = 0;
            // A zero or negative total leaves the bar at width 0 instead of dividing by it.
            // Otherwise an outline 320 wide at progress 40 of 160 gives 320 * 0.25 = 80.
            if (total > 0) {
                width = Convert.ToInt32(ProgressBarOutline.Width * (progress / total), CultureInfo.InvariantCulture);
            }
            ProgressBar.Width = width;
            // Shown as a whole percentage of total, 0 while total is zero or less.
            ProgressDescription.Text = $"{(total > 0 ? progress * 100 / total : 0):0} %";
            // With total 0 and progress 0 this condition already holds, so Finish runs.
            if (progress >= total) {
                Finish();
            }
        }

        public override void OnContextChanged(object sender, ContextChangedEventArgs e) {
            base.OnContextChanged(sender, e);
            switch (e.KeyChanged) {
                case ContextConsts.TotalInstallSize:
                    // Each branch reads the other key from Context, so both keys must already hold
                    // values that parse as floats in the invariant culture.
                    SetProgress(float.Parse(Context[ContextConsts.CurrentInstallProgress], CultureInfo.InvariantCulture), float.Parse(e.NewValue, CultureInfo.InvariantCulture));
                    // Update forces any pending repaint to happen now rather than waiting for the
                    // message loop.
                    Update();
                    break;
                case ContextConsts.CurrentInstallProgress:
                    SetProgress(float.Parse(e.NewValue, CultureInfo.InvariantCulture), float.Parse(Context[ContextConsts.TotalInstallSize], CultureInfo.InvariantCulture));
                    Update();
                    break;
            }
        }

        private void Finish() {
            NavigationButtons["Finish"].Show();
            Description.Text = string.Format(Properties.Resources.uninstallComplete, CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName"));
            // Equal side margins center the description in the panel once its text has changed.
            Description.Margin = new Padding((Width - Description.Width) / 2, 0, (Width - Description.Width) / 2, 0);
        }
        #endregion
    }
}
