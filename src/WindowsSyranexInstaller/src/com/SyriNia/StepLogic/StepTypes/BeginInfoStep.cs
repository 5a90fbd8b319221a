/*
 * Shows BeginInfoPanel bound to the shared context and the manager's logger; starting and stopping
 * do no work and report 0.
 */
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    public class BeginInfoStep : StepAbstract
    {
        public BeginInfoStep(StepManager manager) : base(manager) { }
        public override SyranexPanel GetPanel()
        {
            return new BeginInfoPanel(StepManager.Context, StepManager.Logger);
        }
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
