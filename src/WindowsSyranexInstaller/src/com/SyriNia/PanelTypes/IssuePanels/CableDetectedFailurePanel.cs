/*
 * Shows the driver-failure screen for a detected cable in the red-icon layout built by
 * DriverFailedBasePanel. The screen holds a title, a description naming the configured printer
 * model, three step labels and regional support lines. Everything is appended to TopDownPanel
 * after base.InitGUI has built and pinned it, so the controls follow one another in the order they
 * are added.
 */
using System.Drawing;
using System.Windows.Forms;
using com.SyriNia.Utils;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.IssuePanels
{
    class CableDetectedFailurePanel : DriverFailedBasePanel
    {
        public CableDetectedFailurePanel(StepContext<string, string> context, ILogger logger): base(context, logger)
        { 
        }

        public override void InitGUI()
        {
            base.InitGUI();

            SetTitle(Properties.Resources.driverFailedTitle)
                .TextAlign = ContentAlignment.TopLeft;
            // The "<PrinterName>" token in the localized message is replaced with the ModelName
            // value from the driver config; the rest of the text is kept.
            string driverFailedDescription = Properties.Resources.cableDetectedFailureMessage.Replace("<PrinterName>", CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName"));
            // A maximum width of TopDownPanel's width minus 20, with height 0, lets the label wrap
            // and grow downward. A 400-wide panel, for example, wraps the text at 380.
            SetDescription(driverFailedDescription, 0, ContentAlignment.TopLeft, "", "").MaximumSize = new Size(this.TopDownPanel.Width - 20, 0);

            // One Font instance is shared by all three step labels.
            Font descriptionFont = new Font("Segoe UI", 12f);
            TopDownPanel.Controls.Add(new Label
            {
                Text = Properties.Resources.cableDetectedStep1,
                MaximumSize = new Size(this.TopDownPanel.Width - 20, 0),
                AutoSize = true,
                Margin = new Padding(0, 5, 0, 5),
                Font = descriptionFont
            });
            TopDownPanel.Controls.Add(new Label
            {
                Text = Properties.Resources.cableDetectedStep2,
                MaximumSize = new Size(this.TopDownPanel.Width - 20, 0),
                AutoSize = true,
                Margin = new Padding(0, 5, 0, 5),
                Font = descriptionFont
            });
            TopDownPanel.Controls.Add(new Label
            {
                Text = Properties.Resources.cableDetectedStep3,
                MaximumSize = new Size(this.TopDownPanel.Width - 20, 0),
                AutoSize = true,
                Margin = new Padding(0, 5, 0, 5),
                Font = descriptionFont
            });

            // An empty link and url give a plain heading label, and the leading newline puts a
            // blank line above it.
            AddSupportLink("\n" + Properties.Resources.technicalSupportInformation, "", "");
            // Each region line is its localized label, a space, then the address; only the address
            // part is clickable.
            AddSupportLink(Properties.Resources.AboutTabTechSupportUnitedStates + " ", "vendor-us.example/techsupport", "https://www.vendor-us.example/techsupport");
            AddSupportLink(Properties.Resources.AboutTabTechSupportCanada + " ", "vendor-ca.example/contact-us", "https://www.vendor-ca.example/contact-us");
            AddSupportLink(Properties.Resources.AboutTabTechSupportMexico + " ", "vendor-mx.example/es-mx/contacto", "https://www.vendor-mx.example/es-mx/contacto");
            AddSupportLink(Properties.Resources.AboutTabTechSupportLatinAmerica + " ", "vendor-latam.example/formularios/soporte-tecnico/contacto", "https://www.vendor-latam.example/formularios/soporte-tecnico/contacto");
            AddSupportLink(Properties.Resources.AboutTabTechSupportEurope + " ", "vendor-eu.example/general/solution-center", "https://www.vendor-eu.example/general/solution-center");
            AddSupportLink(Properties.Resources.AboutTabTechSupportAustralia + " ", "vendor-au.example/technical-support", "https://www.vendor-au.example/technical-support");
            AddSupportLink(Properties.Resources.AboutTabTechSupportAsiaPacific + " ", "vendor-uk.example/landing-pages/global-landing-page", "https://www.vendor-uk.example/landing-pages/global-landing-page");
        }
    }
}
