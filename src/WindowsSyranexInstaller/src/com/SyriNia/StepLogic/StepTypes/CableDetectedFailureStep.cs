using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.IssuePanels;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    /// <summary>
    /// Issue screen with no logic of its own. Its OnRun and OnStop return 0 and leave the context
    /// unchanged, so entering or leaving it has no side effects.
    /// </summary>
    public class CableDetectedFailureStep : StepAbstract
    {
        public CableDetectedFailureStep(StepManager manager)
          : base(manager)
        {
            // nothing to do here
        }

        // The panel associated with this step.
        public override SyranexPanel GetPanel()
        {
            return new CableDetectedFailurePanel(StepManager.Context, StepManager.Logger);
        }

        // OnRun gets called when we first enter this step. Use this for starting an installation, beginning a long CPU intensive
        // computation, going to different substeps each installation type, etc.
        public override int OnRun()
        {
            // don't do anything
            return 0;
        }

        // This method gets called when we leave this step. Write here the logic for storing data in the context, etc.
        public override int OnStop()
        {
            // do nothing
            return 0;
        }
    }
}
