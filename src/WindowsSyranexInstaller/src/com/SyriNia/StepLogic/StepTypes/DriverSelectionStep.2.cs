using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.UI.PanelTypes;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    /// <summary>
    /// Lets the user pick a driver. The choice takes effect only when the step is left.
    /// </summary>
    class DriverSelectionStep : StepAbstract
    {
        public DriverSelectionStep(StepManager manager)
          : base(manager)
        {
            // nothing to do here
        }

        // The panel associated with this step.
        public override SyranexPanel GetPanel()
        {
            return new DriverSelectionPanel(StepManager.Context, StepManager.Logger);
        }

        // OnRun gets called when we first enter this step. Use this for starting an installation, beginning a long CPU intensive
        // computation, going to different substeps each installation type, etc.
        public override int OnRun()
        {
            return 0;
        }

        // This method gets called when we leave this step. Write here the logic for storing data in the context with the selected driver, starting downloads, etc.
        public override int OnStop()
        {
            string selectedDriver = StepManager.SearchContext("SelectedDriver");
            if(selectedDriver != null)
            {
                // Not called when nothing is selected. RunElevatedProcess then treats a null
                // selected driver as "all".
                CustomBootstrapperApplication.Config.SelectDriverConfig(selectedDriver);
            }

            return 0;
        }
    }
}
