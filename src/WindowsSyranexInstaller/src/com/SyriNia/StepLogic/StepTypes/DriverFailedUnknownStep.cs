using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.IssuePanels;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    /// <summary>
    /// Failure screen. It runs no logic and stores nothing in the context, so entering or leaving
    /// it has no side effects.
    /// </summary>
    public class DriverFailedUnknownStep : StepAbstract
    {
        public DriverFailedUnknownStep(StepManager manager)
          : base(manager)
        {
            // nothing to do here
        }

        // The panel associated with this step.
        public override SyranexPanel GetPanel()
        {
            return new DriverFailedUnknownPanel(StepManager.Context, StepManager.Logger);
        }

        // OnRun gets called when we first enter this step. Use this for starting an installation, beginning a long CPU intensive
        // computation, going to different substeps each installation type, etc.
        public override int OnRun()
        {
            return 0;
        }

        // This method gets called when we leave this step. Write here the logic for storing data in the context, etc.
        public override int OnStop()
        {
            return 0;
        }
    }
}
