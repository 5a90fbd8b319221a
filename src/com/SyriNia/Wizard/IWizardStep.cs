namespace com.SyriNia.Wizard
{
    /// <summary>
    /// The generic interface which all steps of the wizard implement.
    /// This interface will be used for deserialization of wizard data from json representation to the actual wizard instance
    /// Steptype will complete the information for the wizard step.
    /// </summary>
    public interface IWizardStep
    {
        /// <summary>
        /// Steps are matched by this id when another step's GetNextStepId names it.
        /// </summary>
        string StepId { get; }

        string StepType { get; }

        /// <summary>
        /// Based on the current step and wizard context the next step Id is returned
        /// </summary>
        string GetNextStepId(IWizardContext context);
    }
}
