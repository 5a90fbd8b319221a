/*
 * An action that records, through the application's analytics, that the user accepted data
 * capture; it reads nothing from its XML element.
 */
using System.Xml.Linq;
using WindowsSyranexInstaller.src.com.SyriNia.Analytics;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.Actions
{
    class CaptureDataAction : ActionAbstract
    {
        public CaptureDataAction(XElement element) : base(element)
        {
        }

        override public void Execute()
        {
            CustomBootstrapperApplication.Analytics.SaveCaptureDataStatus(CaptureDataOptions.Accepted);
        }
    }
}
