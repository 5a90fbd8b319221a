/*
 * Shows the first uninstall step: a title built from the installer title, plus a language
 * drop-down in the left navigation bar with a small caption beneath it. The drop-down starts on
 * the SelectedLanguage value found by the step manager when that value is one of the listed
 * languages, and on the first entry otherwise. Picking another language logs it and writes it back
 * to the shared context under SelectedLanguage.
 */
using System;
using System.Drawing;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using System.Windows.Forms;
using WindowsSyranexInstaller.src.com.SyriNia.Assets;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes {
    /// <summary>
    /// Class for the UninstallWelcomePanel
    /// </summary>
    public class UninstallWelcomePanel : SyranexPanel {
        /// <summary>
        /// Dropdown for language selecting.
        /// </summary>
        #region Properties
        public ComboBox LanguageComboBox { get; protected set; }
        #endregion

        #region Constructors
        public UninstallWelcomePanel(StepContext<String, String> context, ILogger logger) : base(context, logger) { }
        #endregion

        #region Initialization Functions
        /// <summary>
        /// <see cref="SyranexPanel.InitGUI"/>
        /// </summary>
        public override void InitGUI() {
            base.InitGUI();
            Title = SetTitle(string.Format(Properties.Resources.uninstallWelcome, CustomBootstrapperApplication.Config.GetInstallerConfigStringValue("InstallerTitle")));

            LanguageComboBox = new ComboBox();
            LanguageComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The items are language name strings, so they can be matched directly against the
            // stored SelectedLanguage string.
            LanguageComboBox.Items.AddRange(LanguageHelper.LanguageStrings);
            LanguageComboBox.FlatStyle = FlatStyle.Flat;
            LanguageComboBox.BackColor = Theme.SurfacePanel;
            LanguageComboBox.ForeColor = Theme.Foreground;
            if (StepManager.SearchContext(ContextConsts.SelectedLanguage) != null && LanguageComboBox.Items.Contains(StepManager.SearchContext(ContextConsts.SelectedLanguage))) {
                LanguageComboBox.SelectedIndex = LanguageComboBox.Items.IndexOf(StepManager.SearchContext(ContextConsts.SelectedLanguage));
            } else {
                // The fallback requires LanguageStrings to be non-empty, since index 0 on an empty
                // list throws.
                LanguageComboBox.SelectedIndex = 0;
            }
            // The handler is attached after the initial selection, so setting the starting index
            // neither logs nor writes back to the context.
            LanguageComboBox.SelectedValueChanged += ChangeLanguage;


            // The right navigation bar shrinks by the combo box width plus its margins and the
            // left bar grows by the same amount, keeping their combined width unchanged.
            NavigationBarRight.Width -= (LanguageComboBox.Width + LanguageComboBox.Margin.Left + LanguageComboBox.Margin.Right);
            NavigationBarLeft.Width += (LanguageComboBox.Width + LanguageComboBox.Margin.Left + LanguageComboBox.Margin.Right);
            NavigationBarLeft.Controls.Add(LanguageComboBox);

            Label langlabel = new Label();
            langlabel.AutoSize = true;
            langlabel.Text = Properties.Resources.language;
            langlabel.Font = new Font("Segoe UI", 8, FontStyle.Bold);
            langlabel.ForeColor = Theme.MutedForeground;
            langlabel.Margin = new Padding(15, 0, 0, 0);
            BottomUpPanel.Controls.Add(langlabel);
        }
        #endregion

        #region UI Functions
        /// <summary>
        /// Updates the language setting.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeLanguage(object sender, EventArgs e) {
            Logger.Log(LogLevel.Info, "Changing language to: " + LanguageComboBox.SelectedItem.ToString());
            // The stored value is the displayed language name, the same form InitGUI matches
            // against when the panel is built again.
            Context[ContextConsts.SelectedLanguage] = LanguageComboBox.SelectedItem.ToString();
        }

        public override void OnContextChanged(object sender, ContextChangedEventArgs e) {
            base.OnContextChanged(sender, e);
        }
        #endregion
    }
}
