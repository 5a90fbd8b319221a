/*
 * Base step with id and type settable only by subclasses; GetNextStepId always returns null.
 */
namespace com.SyriNia.Wizard.Basic
{
    public class BasicWizardStep : IWizardStep
    {
        public string StepId { get; protected set; }
        public string StepType { get; protected set; }

        public string GetNextStepId(IWizardContext context)
        {
            return null;
        }
    }
}
