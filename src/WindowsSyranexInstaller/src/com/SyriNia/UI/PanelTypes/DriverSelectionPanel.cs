/*
 * Shows the driver options from the installer config as a single-selection list and lets the user
 * continue only once a driver is chosen. InitGUI builds the list and must run before InitControls,
 * because InitControls fills DriverList and it stays null until InitGUI creates it. InitControls
 * also starts with Next disabled. Each selection writes the chosen item's text to the step context
 * under SelectedDriver and enables Next; losing the selection disables Next again. Items are owner
 * drawn and centred, and the selected one uses the theme's colours.
 */
using WindowsSyranexInstaller.src.com.SyriNia.Assets;
using WindowsSyranexInstaller.src.com.SyriNia.InstallerConfigXml.Models;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;
using System.Linq;
using System.Windows.Forms;
using WindowsSyranexInstaller.Properties;
using System.Drawing;

namespace WindowsSyranexInstaller.src.com.SyriNia.UI.PanelTypes
{
    class DriverSelectionPanel : SyranexPanel
    {
        public ListBox DriverList;

        public DriverSelectionPanel(StepContext<string, string> context, ILogger logger) : base(context, logger)
        {

        }

        public override void InitGUI()
        {
            base.InitGUI();

            SetTitle(Resources.driverSelectionDriver);

            DriverList = new ListBox();
            DriverList.BorderStyle = BorderStyle.None;
            DriverList.ScrollAlwaysVisible = true;
            DriverList.SelectionMode = SelectionMode.One;
            // Width is the panel's own width as read when InitGUI runs.
            DriverList.Size = new Size(Width, 150);
            DriverList.Margin = new Padding(0, 10, 0, 0);
            DriverList.Font = new Font("Segoe UI", 18);
            // Owner drawing passes every item to drawItemCustom, which receives the 18-point font
            // set above as e.Font.
            DriverList.DrawMode = DrawMode.OwnerDrawVariable;
            DriverList.ItemHeight = 25;
            DriverList.DrawItem += new DrawItemEventHandler(drawItemCustom);
            DriverList.SelectedValueChanged += new System.EventHandler(selectionChanged);
            DriverList.BackColor = CustomBootstrapperApplication.Installer.BackColor;
            DriverList.ForeColor = Theme.Foreground;

            TopDownPanel.Controls.Add(DriverList);
        }

        public override void InitControls()
        {
            base.InitControls();

            // Next stays disabled until selectionChanged sees a selected item.
            NavigationButtons["Next"].Enabled = false;
            // Items are stored as the config returns them. selectionChanged records each one by
            // its ToString text, so the context holds strings, not the items.
            DriverList.Items.AddRange(CustomBootstrapperApplication.Config.GetDriverOptions().ToArray());
        }


        private void selectionChanged(object sender, System.EventArgs e)
        {
            // Required since zero is a valid index
            if (DriverList.SelectedItems.Count > 0)
            {
                Context["SelectedDriver"] = DriverList.SelectedItem.ToString();
                NavigationButtons["Next"].Enabled = true;
            }
            else
            {
                NavigationButtons["Next"].Enabled = false;
            }
        }

        public override void OnContextChanged(object sender, WindowsSyranexInstaller.src.com.SyriNia.Utils.ContextChangedEventArgs e)
        {
            base.OnContextChanged(sender, e);
        }

        private void drawItemCustom(object sender, DrawItemEventArgs e)
        {
               ListBox lb = (ListBox)sender;

        // Check whether index valid
            if (e.Index > -1)
            {
                // Check the state
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                 
                    // Rebuilds the arguments with the Selected bit cleared by XOR, which is
                    // certain to be set here, and with the theme's selected colours. This makes
                    // DrawBackground and the brush below paint in those colours instead of the
                    // system highlight.
                    e = new DrawItemEventArgs(e.Graphics,
                                              e.Font,
                                              e.Bounds,
                                              e.Index,
                                              (e.State ^ DrawItemState.Selected),
                                              Theme.SelectedItemForeground,
                                              Theme.SelectedItemBackground);
                   
                }
                e.DrawBackground();
                object item = lb.Items[e.Index];

            // Calculate the offset required
                SizeF size = e.Graphics.MeasureString(item.ToString(), e.Font);
                Brush brush = new SolidBrush(e.ForeColor);

                // Centres the text in the item. For an item 200 pixels wide and 25 high, and text
                // measuring 80 by 15, x is Left + 100 - 40 = Left + 60 and y is Top + (25 - 15) /
                // 2 = Top + 5.
                e.Graphics.DrawString(item.ToString(),
                            e.Font,
                            brush, e.Bounds.Left + ((e.Bounds.Width / 2) - (size.Width / 2)),
                            e.Bounds.Top + (e.Bounds.Height - size.Height) / 2);
                // A new brush is made for each item and disposed after it is drawn.
                brush.Dispose();

                e.DrawFocusRectangle();
            }
        }

    }
}
