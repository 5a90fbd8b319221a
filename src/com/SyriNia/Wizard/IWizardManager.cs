namespace com.SyriNia.Wizard
{
    /// <summary>
    /// Holds various wizards with their ids
    /// Gets the wizard for a given Id from its list.
    /// </summary>
    public interface IWizardManager
    {
        /// <summary>
        /// Gets the wizard with the given Id
        /// </summary>
        IWizard GetWizard(string wizardId);
    }
}
