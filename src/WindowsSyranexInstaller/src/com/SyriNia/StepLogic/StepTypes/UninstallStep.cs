/*
 * A step that shows the uninstall panel and runs the inherited uninstall/install process when it
 * is run.
 */
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    public class UninstallStep : InstallStepAbstract
    {
        public UninstallStep(StepManager manager) : base(manager)
        { }

        public override SyranexPanel GetPanel()
        {
            return new UninstallPanel(StepManager.Context, this.StepManager.Logger);
        }

        public override int OnRun()
        {
            // Returns whatever the inherited process returns as this step's result code, calling
            // it with false.
            return RunUninstallInstallProcess(false);
        }

        public override int OnStop()
        {
            return 0;
        }
    }
}
