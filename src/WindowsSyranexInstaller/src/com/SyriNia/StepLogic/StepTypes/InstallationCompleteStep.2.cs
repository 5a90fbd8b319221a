using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    /// <summary>
    /// Final screen. It has no logic of its own and only supplies its panel.
    /// </summary>
    class InstallationCompleteStep : StepAbstract
    {
        public InstallationCompleteStep(StepManager manager)
          : base(manager)
        {
            // nothing to do here
        }

        // The panel associated with this step.
        public override SyranexPanel GetPanel()
        {
            return new InstallationCompletePanel(StepManager.Context, StepManager.Logger);
        }

        public override int OnRun()
        {
            return 0;
        }

        #region Suspend, resume and stop the process

        // This method should return 0 if we were able to successfully stop the steps.
        public override int OnStop()
        {
            // Leaving this step stores nothing in the context.
            return 0;
        }
        #endregion
    }
}
