using com.Microsoft.Windows;
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WindowsSyranexInstaller.src.com.SyriNia.Assets;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes {
    /// <summary>
    /// Class for the network connections panel.<br/><br/>
    /// 
    /// Intended Context Values:<br/>
    /// [Input] AvailableDevices, base-64 encoded value of serial numbers of available devices.<br/><br/>
    /// [Output] SelectedDeviceName = Friendly Name of the device the user selected from the printer list.
    /// </summary>
    class NetworkConnectionsPanel : SyranexPanel {
        #region Properties
        /// <summary>
        /// Holds the decoded device names; the user's pick becomes SelectedDeviceName.
        /// </summary>
        public ListBox ConnectionList { get; protected set; }
        #endregion

        #region Constructors
        public NetworkConnectionsPanel(StepContext<string, string> context, ILogger logger) : base(context, logger) { }
        #endregion

        #region Initialization Functions
        /// <summary>
        /// <see cref="SyranexPanel.InitGUI"/>
        /// </summary>
        public override void InitGUI() {
            base.InitGUI();
            SetTitle(Properties.Resources.networkConnectionsTitle);

            SetDescription(Properties.Resources.networkConnectionsDescription, 0, ContentAlignment.TopCenter);

            ConnectionList = new ListBox();
            ConnectionList.BorderStyle = BorderStyle.None;
            ConnectionList.ScrollAlwaysVisible = true;
            ConnectionList.SelectionMode = SelectionMode.One;
            ConnectionList.Size = new Size(Width, 150);
            ConnectionList.Margin = new Padding(0, 10, 0, 0);
            ConnectionList.Font = new Font("Segoe UI", 18);
            ConnectionList.DrawMode = DrawMode.OwnerDrawVariable;
            ConnectionList.ItemHeight = 25;
            // Owner drawing lets each entry be centred and shown in theme colours instead of the
            // system highlight.
            ConnectionList.DrawItem += drawItemCustom;
            ConnectionList.SelectedValueChanged += selectionChanged;
            ConnectionList.BackColor = CustomBootstrapperApplication.Installer.BackColor;
            ConnectionList.ForeColor = Theme.Foreground;

            // With no AvailableDevices in context, the list starts empty and Next stays disabled.
            if (StepManager.SearchContext("AvailableDevices") != null) {
                // AvailableDevices is a comma-separated list. Only the part of each entry before
                // the first '-' is base-64 decoded as UTF-8, and that text is what the user sees.
                ConnectionList.Items.AddRange(StepManager.SearchContext("AvailableDevices").Split(',').Select(s => {
                    string encodedName = s.Split('-').First();
                    return Encoding.UTF8.GetString(Convert.FromBase64String(encodedName));
                }).ToArray());
            }
            TopDownPanel.Controls.Add(ConnectionList);
        }

        /// <summary>
        /// <see cref="SyranexPanel.InitControls"/>
        /// </summary>
        public override void InitControls() {
            base.InitControls();
            // Next stays disabled until selectionChanged sees a selected item.
            NavigationButtons["Next"].Enabled = false;
        }
        #endregion

        #region UI Functions
        /// <summary>
        /// used to redraw the ListBox to make it look like a Radio Button list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void drawItemCustom(object sender, DrawItemEventArgs e) {
            var lb = (ListBox)sender;
            // An index of -1 is raised for an empty list, and there is nothing to draw.
            if (e.Index > -1) {
                object item = lb.Items[e.Index];
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) {
                    // Clearing the Selected flag stops DrawBackground from using the system
                    // highlight colour, so the theme's selected colours passed here are used
                    // instead.
                    e = new DrawItemEventArgs(e.Graphics, e.Font, e.Bounds, e.Index, e.State ^ DrawItemState.Selected, Theme.SelectedItemForeground, Theme.SelectedItemBackground);
                }
                // Draw the background of the ListBox control for each item.
                e.DrawBackground();
                // Draw the current item text based on the current Font and the custom brush settings.
                SizeF size = e.Graphics.MeasureString(item.ToString(), e.Font);
                Brush brush = new SolidBrush(e.ForeColor);
                // Centres the text in the item bounds. For example, with bounds 400 wide starting
                // at 0 and text 100 wide, x = 0 + 200 - 50 = 150.
                e.Graphics.DrawString(item.ToString(), e.Font, brush, e.Bounds.Left + ((e.Bounds.Width / 2) - (size.Width / 2)), e.Bounds.Top + (e.Bounds.Height - size.Height) / 2);
                brush.Dispose();
                // Draw the focus rectangle around the selected item.
                e.DrawFocusRectangle();
            }
        }

        /// <summary>
        /// enables next if the item is selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectionChanged(object sender, EventArgs e) {
            // Next is enabled only while an item is selected, so the next step can rely on
            // SelectedDeviceName being set.
            if (ConnectionList.SelectedItems.Count > 0) {
                Context["SelectedDeviceName"] = ConnectionList.SelectedItem.ToString();
                NavigationButtons["Next"].Enabled = true;
            } else {
                NavigationButtons["Next"].Enabled = false;
            }
        }

        /// <summary>
        /// Update device list if updated.
        /// <see cref="SyranexPanel.OnContextChanged(object, ContextChangedEventArgs)"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnContextChanged(object sender, ContextChangedEventArgs e) {
            base.OnContextChanged(sender, e);
            // A new AvailableDevices value replaces the whole list. As in InitGUI, only the part of
            // each entry before the first '-' is decoded.
            if (e.KeyChanged == "AvailableDevices") {
                ConnectionList.Items.Clear();
                // Select is lazy, and ToArray is what forces each item to be decoded and added.
                // Removing ToArray would leave the list empty.
                e.NewValue.Split(',').Select(s => {
                    string encodedName = s.Split('-').First();
                    string item = Encoding.UTF8.GetString(Convert.FromBase64String(encodedName));
                    ConnectionList.Items.Add(item);
                    return item;
                }).ToArray();
            }
        }
        #endregion
    }
}
