/*
 * Shows a driver-failure screen in the base red-icon layout, with a title, a general failure
 * description and seven regional support lines, each ending in a clickable address.
 */
using System.Drawing;
using System.Windows.Forms;
using com.SyriNia.Utils;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.IssuePanels
{
    class DriverFailedUnknownPanel : DriverFailedBasePanel
    {
        public DriverFailedUnknownPanel(StepContext<string, string> context, ILogger logger): base(context, logger)
        {
        }

        public override void InitGUI()
        {
            base.InitGUI();

            SetTitle(Properties.Resources.driverFailedTitle)
                .TextAlign = ContentAlignment.TopLeft;
            var description = SetDescription(Properties.Resources.driverFailedDescription, 0, ContentAlignment.TopLeft, "", "");
            // The description is capped at TopDownPanel's size, with a 20 pixel right margin, so
            // it wraps inside the scrolling area instead of widening it.
            description.MaximumSize = this.TopDownPanel.Size;
            description.Margin = new Padding(0, 0, 20, 0);

            // There is no support heading, so the region lines follow the description directly. In
            // each line only the address after the space is clickable.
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
