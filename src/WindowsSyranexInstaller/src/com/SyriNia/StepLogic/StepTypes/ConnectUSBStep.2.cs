using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using com.Microsoft.Windows;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    /// <summary>
    /// Waits for the print queue to appear in the registry under the model name, which confirms a
    /// USB install.
    /// </summary>
    public class ConnectUSBStep : StepAbstract
    {


        public ConnectUSBStep(StepManager manager)
          : base(manager)
        {
            
        }

        // The panel associated with this step.
        public override SyranexPanel GetPanel()
        {
            return new ConnectUSBPanel(StepManager.Context, StepManager.Logger);
        }

        public override int OnRun()
        {
            // We need to put this in a task, have it run async, so the X button can close the vall
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // Check whether the printer already exists
                var printerExists = ConfirmPrinterRegistryKey();

                if (printerExists)
                {
                    // Stored under a literal key, not a ContextConsts value.
                    StepManager.Context["DriverExists"] = "True";
                }
                else
                {
                    StepManager.Context["DriverExists"] = "False";
                    // we need to go back to the UI thread Hwnd to do the UI change
                    CustomBootstrapperApplication.Dispatcher.Invoke((Action)(() =>
                    {
                        StepManager.ChangeStep("ConnectionWarning");
                    }));
                }
            });
            return 0;
        }

        #region Suspend, resume and stop the process

        // This method should return 0 if we were able to successfully stop the steps.
        public override int OnStop()
        {
            return 0;
        }
        #endregion

        private bool ConfirmDriver()
        {
            string modelName = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName");
            return WindowsProxy.GetSystemProxy().CheckIfDriverExists(modelName);
        }

        /// <summary>
        /// Checks every 500 ms for up to 30 seconds, about 60 attempts. It records install type
        /// "USB" on the first hit.
        /// </summary>
        private bool ConfirmPrinterRegistryKey()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            string modelName = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName");
            while (stopWatch.Elapsed.TotalSeconds < 30)
            {
                
                var registry =
                  Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers\" + modelName);
                if (registry == null)
                {
                    System.Threading.Thread.Sleep(500); // Key wasn't found yet, Wait and try once more
                    continue;
                }

                // Only the key's existence matters, so it is closed at once.
                registry.Close();
                CustomBootstrapperApplication.Analytics.SendStatistic("InstallType", "USB");
                CustomBootstrapperApplication.logger.Log(LogLevel.ERROR, "Printer registry key found");
                return true;

            }

            CustomBootstrapperApplication.logger.Log(LogLevel.INFO, "Printer registry key was not found!");
            return false;
        }
    }
}
