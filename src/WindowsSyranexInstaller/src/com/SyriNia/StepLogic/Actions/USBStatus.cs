/*
 * Enumerates three USB connection states used by step logic actions.
 */
namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.Actions
{
    public enum USBStatus { Disconnected, ConnectedEarly, Connected };
}
