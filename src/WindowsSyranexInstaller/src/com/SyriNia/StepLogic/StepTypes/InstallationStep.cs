using WindowsSyranexInstaller.src.com.SyriNia.Utils;
using System.Windows.Forms;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;


namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    /// <summary>
    /// Install variant of the elevated driver step. It runs the shared base process with install
    /// set to true.
    /// </summary>
    public class InstallationStep : InstallStepAbstract
    {
        #region constructors and methods


        public InstallationStep(StepManager manager)
          : base(manager)
        {

        }

        // The panel associated with this step.
        public override SyranexPanel GetPanel()
        {
            return new InstallationPanel(StepManager.Context, StepManager.Logger);
        }

        // OnRun gets called when we first enter this step. Use this for starting an installation, beginning a long CPU intensive
        // computation, going to different substeps each installation type, etc.
        public override int OnRun()
        {
            // Blocks until the client finishes or 4 minutes pass. It returns 0, 1 or -1, the same
            // as RunElevatedProcess.
            return RunUninstallInstallProcess(true);
        }

        #region Suspend, resume and stop the process

        // This method should return 0 if we were able to successfully stop the steps.
        public override int OnStop()
        {
            return 0;
        }
        #endregion
        #endregion
    }
}
