/*
 * Implements IWizardManager with no members of its own.
 */
namespace com.SyriNia.Wizard.Basic
{
    public class BasicWizardManager : IWizardManager
    {
    }
}
