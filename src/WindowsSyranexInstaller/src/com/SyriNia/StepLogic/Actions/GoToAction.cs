/*
 * An action that switches the installer to another step, named by the text of its XML element.
 */
using System.Xml.Linq;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.Actions
{
    class GoToAction : ActionAbstract
    {
        private string mDestinationStep;

        public GoToAction(XElement element) : base(element)
        {
            // An element whose text is "Finish", for instance, makes Execute ask the manager for
            // the step named "Finish".
            mDestinationStep = element.Value;
        }

        public override void Execute()
        {
            if (mDestinationStep != null)
            {
                CustomBootstrapperApplication.Manager.ChangeStep(mDestinationStep);
            }
        }
    }
}
