/*
 * An action that records, through the application's analytics, that the user declined data
 * capture; it reads nothing from its XML element.
 */
using System.Xml.Linq;
using WindowsSyranexInstaller.src.com.SyriNia.Analytics;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.Actions
{
    class IgnoreDataAction : ActionAbstract
    {
        public IgnoreDataAction(XElement element) : base(element)
        {
        }

        override public void Execute()
        {
            CustomBootstrapperApplication.Analytics.SaveCaptureDataStatus(CaptureDataOptions.Declined);
        }
    }
}
