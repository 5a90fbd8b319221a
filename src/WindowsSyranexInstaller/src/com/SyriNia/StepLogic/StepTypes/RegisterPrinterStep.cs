/*
 * A step that only shows the printer registration panel, handing it the step manager's shared
 * context and logger.
 */
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    public class RegisterPrinterStep : StepAbstract
    {
        public RegisterPrinterStep(StepManager manager) : base(manager)
        { }

        public override SyranexPanel GetPanel()
        {
            return new RegisterPrinterPanel(
                StepManager.Context,
                this.StepManager.Logger);
        }

        /// <summary>
        /// There is no work to run here, so the step always reports 0.
        /// </summary>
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
