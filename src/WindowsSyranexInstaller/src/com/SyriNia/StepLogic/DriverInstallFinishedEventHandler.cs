/*
 * Handler signature for events that carry DriverInstallFinishedEventArgs.
 */
namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic
{
    public delegate void DriverInstallFinishedEventHandler(object sender, DriverInstallFinishedEventArgs e);
}
