using System;
using System.Globalization;
using System.Windows.Forms;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.IssuePanels;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    /// <summary>
    /// Counts how often the connection warning appears and gives up after repeated visits.
    /// </summary>
    public class ConnectionIssueStep : StepAbstract
    {
        public ConnectionIssueStep(StepManager manager)
          : base(manager)
        {
            // nothing to do here
        }
        
        // The panel associated with this step.
        public override SyranexPanel GetPanel()
        {
            return new ConnectionIssuePanel(StepManager.Context, StepManager.Logger);
        }

        // OnRun gets called when we first enter this step. Use this for starting an installation, beginning a long CPU intensive
        // computation, going to different substeps each installation type, etc.
        public override int OnRun()
        {
            // The first visit stores "1". Visits with counts 1 and 2 show Retry and raise the
            // count to 2 and 3. At 3 or more, Retry is hidden and the flow moves to DriverFailed,
            // so the fourth visit fails.
            var warningCountString = StepManager.SearchContext(ContextConsts.WarningDisplayed);
            if (warningCountString == null)
            {
                StepManager.Context[ContextConsts.WarningDisplayed] = "1";
            }
            else
            {
                // Throws if the stored count is not a number.
                var warningCount = Convert.ToInt32(warningCountString, CultureInfo.InvariantCulture);
                if (warningCount >= 3)
                {
                    StepManager.Context[ContextConsts.DisplayRetryButton] = "False";
                    StepManager.ChangeStep("DriverFailed");
                }
                else
                {
                    StepManager.Context[ContextConsts.DisplayRetryButton] = "True";
                    StepManager.Context["WarningDisplayed"] = Convert.ToString(warningCount + 1, CultureInfo.InvariantCulture);
                }
            }
            return 0;
        }

        // This method gets called when we leave this step. Write here the logic for storing data in the context, etc.
        public override int OnStop()
        {
            return 0;
        }
    }
}
