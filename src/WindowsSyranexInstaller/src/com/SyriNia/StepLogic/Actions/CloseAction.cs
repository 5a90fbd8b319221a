/*
 * An action that asks the application's step manager to close the installer; its XML element
 * carries no settings.
 */
using System.Xml.Linq;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.Actions
{
    class CloseAction : ActionAbstract
    {
        public CloseAction(XElement element) : base(element)
        {
        }

        override public void Execute()
        {
            CustomBootstrapperApplication.Manager.CloseInstaller();
        }
    }
}
