/*
 * Lets the user choose a driver on DriverSelectionPanel. On leaving, it applies the
 * "SelectedDriver" context value to the configuration. ChangeStep calls OnStop before building the
 * next step, so later steps read the chosen driver's config.
 */
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.UI.PanelTypes;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    class DriverSelectionStep : StepAbstract
    {
        public DriverSelectionStep(StepManager manager) : base(manager) { }
        public override SyranexPanel GetPanel()
        {
            return new DriverSelectionPanel(StepManager.Context, this.StepManager.Logger);
        }
        public override int OnRun()
        {
            return 0;
        }
        public override int OnStop()
        {
            string driver = StepManager.SearchContext("SelectedDriver");
            // Without a selection, the configuration keeps its current driver.
            if (driver != null)
            {
                CustomBootstrapperApplication.Config.SelectDriverConfig(driver);
            }
            return 0;
        }
    }
}
