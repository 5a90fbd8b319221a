/*
 * Outcomes of a step: success, or a cable, connection or driver error.
 */
namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic
{
    public enum StepExitStatus
    {
        OK, CABLE_ERROR, CONNECTION_ERROR, DRIVER_ERROR
    }
}
