namespace com.SyriNia.Wizard
{
    /// <summary>
    /// Deserialization class from json file to wizard object.
    /// Contains list of the steps for the wizard
    /// </summary>
    public interface IWizardModel
    {
        /// <summary>
        /// Turns a step id, such as one from GetNextStepId, into its step.
        /// </summary>
        IWizardStep GetStepById(string stepId);
    }
}
