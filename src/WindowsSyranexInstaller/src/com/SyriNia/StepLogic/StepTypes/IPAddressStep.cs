/*
 * Step for the IP address panel, built from the shared context and logger; entering and leaving
 * the step does no work and returns 0.
 */
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    public class IPAddressStep : StepAbstract
    {
        public IPAddressStep(StepManager manager)
          : base(manager)
        {
          
        }

        // The panel associated with this step.
        public override SyranexPanel GetPanel()
        {
            return new IPAddressPanel(StepManager.Context, StepManager.Logger);
        }

        /// <summary>
        /// Returns 0 without touching the context or changing the step.
        /// </summary>
        public override int OnRun()
        {
            return 0;
        }

       

        public override int OnStop()
        {
            return 0;
        }
    }
}
