/*
 * Wizard base holding a subclass-settable id and a string-keyed step cache.
 */
using System.Collections.Generic;

namespace com.SyriNia.Wizard.Basic
{
    public class BasicWizard : IWizard
    {
        public string WizardId { get; protected set; }

        protected IDictionary<string, IWizardStep> mStepCache;
    }
}
