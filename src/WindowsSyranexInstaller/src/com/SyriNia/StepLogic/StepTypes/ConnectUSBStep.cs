/*
 * On run, checks for the USB printer's registry key on a pool task through UsbPrinterHelper, so
 * OnRun returns at once. The result is stored as DriverExists "True" or "False" in the shared
 * context. When the key is missing or the check throws, the wizard moves to the ConnectionWarning
 * screen through the dispatcher; when it is found, a "USB" install type statistic is sent. OnStop
 * does no work, so the task's result is acted on whenever it finishes.
 */
using System;
using System.Threading.Tasks;

using com.Microsoft.Windows;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    public class ConnectUSBStep : StepAbstract
    {
        public ConnectUSBStep(StepManager manager) : base(manager) { }
        public override SyranexPanel GetPanel()
        {
            return new ConnectUSBPanel(StepManager.Context, StepManager.Logger);
        }
        public override int OnRun()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Check if driver exists
                    bool driverExists = ConfirmPrinterRegistryKey();
                    if (driverExists)
                    {
                        StepManager.Context["DriverExists"] = "True";
                    }
                    else
                    {
                        StepManager.Context["DriverExists"] = "False";
                        // Dispatcher.Invoke runs ChangeStep on the dispatcher thread and waits for
                        // it there.
                        CustomBootstrapperApplication.Dispatcher.Invoke((Delegate)new Action(() => { this.StepManager.ChangeStep(ErrorScreenIds.ConnectionWarning); }));
                    }
                }
                catch (Exception ex)
                {
                    this.StepManager.Logger.Log(LogLevel.ERROR_OCC, $"Exception while checking for USB driver registry key: {ex.Message}");
                    // An exception is treated like a missing key: DriverExists becomes "False" and
                    // the warning screen follows.
                    StepManager.Context["DriverExists"] = "False";
                    CustomBootstrapperApplication.Dispatcher.Invoke((Delegate)new Action(() => { this.StepManager.ChangeStep(ErrorScreenIds.ConnectionWarning); }));
                }
            });
            return 0;
        }
        public override int OnStop()
        {
            return 0;
        }
        private bool ConfirmDriver()
        {
            string driverName = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName");
            return WindowsProxy.GetSystemProxy().CheckIfDriverExists(driverName);
        }

        private bool ConfirmPrinterRegistryKey()
        {
            UsbPrinterHelper upHelper = new UsbPrinterHelper(CustomBootstrapperApplication.proxy, CustomBootstrapperApplication.Config, CustomBootstrapperApplication.logger);
            // Called inside the task started by OnRun, so however long the helper takes does not
            // hold up the caller.
            bool printerKeyFound = upHelper.WaitForPrinterRegistryKey();

            if (printerKeyFound)
            {
                CustomBootstrapperApplication.Analytics.SendStatistic("InstallType", "USB");
            }
            return printerKeyFound;
        }
    }
}
