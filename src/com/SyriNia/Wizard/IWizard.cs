namespace com.SyriNia.Wizard
{
    /// <summary>
    /// Wizard sequence.
    /// It has a list of steps within which navigation happens using predefined rules
    /// If some steps have conditional logic then there should be a wizardContext available which holds the necessary information
    /// For context and rules, refer to Context and rules.
    /// </summary>
    public interface IWizard
    {
        /// <summary>
        /// Unique identifier for an instance of the wizard
        /// </summary>
        string WizardId { get; }

        /// <summary>
        /// Gets step representation
        /// There might not be a "current step" - so no argument passed
        /// wizard context is passed to get context variables to check against rules/conditions for navigation
        /// </summary>
        IWizardStep GetNextStep(IWizardContext context);
    }
}
