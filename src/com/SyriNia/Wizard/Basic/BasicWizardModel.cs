/*
 * Registry of wizard steps keyed by StepId, with the dictionary created on the first successful
 * registration.
 */
using System.Collections.Generic;

namespace com.SyriNia.Wizard.Basic
{
    public class BasicWizardModel : IWizardModel
    {
        protected IDictionary<string, IWizardStep> mStepCache;

        public bool RegisterStep(IWizardStep step)
        {
            if ((step != null) && (!string.IsNullOrEmpty(step.StepId)))
            {
                if (mStepCache == null)
                    mStepCache = new Dictionary<string, IWizardStep>();

                // A repeated StepId overwrites the earlier step; a null step or empty id returns
                // false.
                mStepCache[step.StepId] = step;
                return true;
            }
            return false;
        }

        public IWizardStep GetStepById(string stepId)
        {
            IWizardStep result = null;

            // Null for an empty id, no registered steps or an unknown id.
            if ((!string.IsNullOrEmpty(stepId)) && (mStepCache != null) && (mStepCache.ContainsKey(stepId)))
            {
                result = mStepCache[stepId];
            }

            return result;
        }
    }
}
