/*
 * Shows CaptureDataAgreementPanel bound to the shared context and logger; the step does nothing on
 * run or stop and always reports 0.
 */
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    public class CaptureDataAgreementStep : StepAbstract
    {
        public CaptureDataAgreementStep(StepManager manager) : base(manager) { }
        public override SyranexPanel GetPanel()
        {
            return new CaptureDataAgreementPanel(StepManager.Context, StepManager.Logger);
        }
        public override int OnRun()
        {
            return 0;
        }
        public override int OnStop()
        {
            return 0;
        }
    }
}
