namespace com.SyriNia.Wizard
{
    /// <summary>
    /// Context for a running wizard.
    /// Holds data and results required for making choices to move various steps of the wizard
    /// May make use of an underlying data structure like hashmap or can have its own class which will do this
    /// eg wizard might have questions which have yes and no options.
    /// If corresponding IWizardStep has step type input, then the wizardcontext might hold a hashmap of all the question ids to their answers
    /// </summary>
    public interface IWizardContext
    {
        /// <summary>
        /// Get the string value of "keyName" from context. If not present return the default value.
        /// </summary>
        string GetStringProperty(string keyName, string defaultValue);

        /// <summary>
        /// Takes an int default but returns a string, so callers convert the returned text
        /// themselves.
        /// </summary>
        string GetIntProperty(string keyName, int defaultValue);
    }
}
