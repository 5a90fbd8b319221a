/*
 * Shows which components the installer will set up, as a table of name, description and version
 * inside TopDownPanel. The driver row is always built. The print utility and communication service
 * rows are built only when the matching constructor flag is true. The version cells are labels
 * exposed as properties, and their text is filled later by context-change events keyed by the
 * context entry name. InitGUI must therefore run before those events for the versions to appear.
 */
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;
using WindowsSyranexInstaller.Properties;
using System.Windows.Forms;
using System.Drawing;

namespace WindowsSyranexInstaller.src.com.SyriNia.UI.PanelTypes
{
    class PrintUtilityInfoPanel : SyranexPanel
    {
        /// <summary>
        /// InitGUI replaces these three initial labels with new ones. Text assigned before InitGUI
        /// goes to these first instances, which are never placed in the table.
        /// </summary>
        public Label DriverVersionLabel { get; protected set; } = new Label();
        public Label PrintUtilityVersionLabel { get; protected set; } = new Label();
        public Label CommunicationServiceLabel { get; protected set; } = new Label();
        /// <summary>
        /// Both flags are read only by InitGUI, to decide whether table rows 1 and 2 are built.
        /// </summary>
        private bool _includeBpu;
        private bool _includeBcs;

        public PrintUtilityInfoPanel(StepContext<string, string> context, ILogger logger, bool includeBpu, bool includeBcs) : base(context, logger)
        {
            _includeBpu = includeBpu;
            _includeBcs = includeBcs;
        }

        public override void InitGUI()
        {
            base.InitGUI();

            SetTitle(Resources.whatAreWeInstalling);

            DriverVersionLabel = new Label()
            {
                AutoSize = true,
                TextAlign = ContentAlignment.TopLeft,
                Font = new Font("Segoe UI", 12)
            };

            PrintUtilityVersionLabel = new Label()
            {
                AutoSize = true,
                TextAlign = ContentAlignment.TopLeft,
                Font = new Font("Segoe UI", 12)
            };

            CommunicationServiceLabel = new Label()
            {
                AutoSize = true,
                TextAlign = ContentAlignment.TopLeft,
                Font = new Font("Segoe UI", 12)
            };

            // The width is fixed at the content panel width minus 25. The height starts at 50 and
            // auto-grows with the rows, up to the content panel's maximum height.
            var tableLayoutPanel = new TableLayoutPanel()
            {
                RowCount = 3,
                ColumnCount = 3,
                MinimumSize = new Size(TopDownPanel.Width - 25, 50),
                MaximumSize = new Size(TopDownPanel.Width - 25, TopDownPanel.MaximumSize.Height),
                AutoSize = true,
                Margin = new Padding(20, 20, 20, 0)
            };
            // The three columns split the width 25/55/20 percent for name, description and
            // version.
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle()
            {
                SizeType = SizeType.Percent,
                Width = 25
            });
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle()
            {
                SizeType = SizeType.Percent,
                Width = 55
            });
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle()
            {
                SizeType = SizeType.Percent,
                Width = 20
            });
            // Every row auto-sizes to its tallest label, so the minimum heights given to the
            // labels below set each row's least height.
            tableLayoutPanel.RowStyles.Add(new RowStyle()
            {
                SizeType = SizeType.AutoSize
            });
            tableLayoutPanel.RowStyles.Add(new RowStyle()
            {
                SizeType = SizeType.AutoSize
            });
            tableLayoutPanel.RowStyles.Add(new RowStyle()
            {
                SizeType = SizeType.AutoSize
            });

            // Each Add call below places a control by column index and then row index.
            var controls = tableLayoutPanel.Controls;

            // Syranex Precision driver
            controls.Add(new Label()
            {
                Text = string.Format(WindowsSyranexInstaller.Properties.Resources.driverTitle, CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PrinterName")),
                AutoSize = true,
                MinimumSize = new Size(50, 60),
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                Margin = new Padding(0, 0, 0, 15)
            }, 0, 0);
            controls.Add(new Label()
            {
                Text = Resources.driverDescription,
                AutoSize = true,
                MinimumSize = new Size(300, 60),
                Font = new Font("Segoe UI", 12)
            }, 1, 0);
            // The driver version sits in column 2 of row 0, a row that is built regardless of the
            // flags.
            controls.Add(DriverVersionLabel, 2, 0);

            // When this flag is false, row 1 gets no controls. OnContextChanged still sets
            // PrintUtilityVersionLabel, but that label is never shown.
            if (_includeBpu)
            {
                // Syranex Print Utility
                controls.Add(new Label()
                {
                    Text = Resources.SyranexPrintUtility,
                    AutoSize = true,
                    MinimumSize = new Size(50, 105),
                    Font = new Font("Segoe UI", 12, FontStyle.Bold)
                }, 0, 1);
                // The print utility row gets a taller minimum height, 105, than the other two
                // rows, which use 60.
                controls.Add(new Label()
                {
                    Text = Resources.printUtilityDescription,
                    AutoSize = true,
                    MinimumSize = new Size(300, 105),
                    Font = new Font("Segoe UI", 12)
                }, 1, 1);
                controls.Add(PrintUtilityVersionLabel, 2, 1);
            }

            // The communication service row follows the same pattern in row 2, controlled by the
            // second flag.
            if (_includeBcs)
            {
                controls.Add(new Label()
                {
                    Text = Resources.SyranexCommunicationService,
                    AutoSize = true,
                    MinimumSize = new Size(50, 60),
                    Font = new Font("Segoe UI", 12, FontStyle.Bold)
                }, 0, 2);
                controls.Add(new Label()
                {
                    Text = Resources.communicationServiceDescription,
                    AutoSize = true,
                    MinimumSize = new Size(300, 60),
                    Font = new Font("Segoe UI", 12)
                }, 1, 2);
                controls.Add(CommunicationServiceLabel, 2, 2);
            }

            // The finished table is the only control this panel adds to TopDownPanel after the
            // title.
            TopDownPanel.Controls.Add(tableLayoutPanel);
        }

        public override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            // Base handling runs first. After that only three keys are acted on, and any other key
            // is ignored here.
            base.OnContextChanged(sender, e);

            switch (e.KeyChanged)
            {
                case "DriverVersion":
                    // The new context value is shown as the version text exactly as received.
                    DriverVersionLabel.Text = e.NewValue;
                    break;
                case "PrintUtilityVersion":
                    PrintUtilityVersionLabel.Text = e.NewValue;
                    break;
                case "CommunicationServiceVersion":
                    CommunicationServiceLabel.Text = e.NewValue;
                    break;
            }

        }
    }
}
