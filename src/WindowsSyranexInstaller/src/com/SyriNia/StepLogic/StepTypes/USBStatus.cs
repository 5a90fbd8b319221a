/*
 * Defines three USB connection states as a plain enum.
 */
namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    public enum USBStatus
    {
        /// <summary>
        /// First member with value 0, so an unset USBStatus reads as Disconnected.
        /// </summary>
        Disconnected,
        ConnectedEarly,
        Connected
    };
}
