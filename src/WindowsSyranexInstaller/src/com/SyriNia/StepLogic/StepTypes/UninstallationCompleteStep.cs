/*
 * A step that shows the uninstall-complete panel with the shared context and logger; running or
 * stopping it does nothing and returns 0.
 */
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    class UninstallationCompleteStep : StepAbstract
    {
        public UninstallationCompleteStep(StepManager manager) : base(manager)
        {
        }

        public override SyranexPanel GetPanel()
        {
            return new UninstallationCompletePanel(StepManager.Context, this.StepManager.Logger);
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
