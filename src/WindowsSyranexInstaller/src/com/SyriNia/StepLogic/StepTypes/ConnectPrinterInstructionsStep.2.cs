using System;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using com.Microsoft.Windows;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    /// <summary>
    /// Polls for a USB or network connection while the instructions panel is shown. If neither is
    /// found, it routes to ConnectionWarning.
    /// </summary>
    public class ConnectPrinterInstructionsStep : StepAbstract
    {
        private bool foundUSBDevice;
        private bool connectedToWifi;
        
        public ConnectPrinterInstructionsStep(StepManager manager)
          : base(manager)
        {
            
        }

        // The panel associated with this step.
        public override SyranexPanel GetPanel()
        {
            return new ConnectPrinterInstructionsPanel(StepManager.Context, StepManager.Logger);
        }

        public override int OnRun()
        {
            // Cleared on every entry to this step.
            StepManager.Context[ContextConsts.PrematureUSBFlag] = "False";
            string displayUSBWarning = StepManager.SearchContext(ContextConsts.DisplayUSBWarning);
            // Any stored value normalizes to "True". An absent value becomes "False".
            if (displayUSBWarning != null)
            {
                StepManager.Context[ContextConsts.DisplayUSBWarning] = "True";
            }
            else
            {
                StepManager.Context[ContextConsts.DisplayUSBWarning] = "False";
            }

            tryToConnectAndWait();
            return 0;
        }

        /// <summary>
        /// Makes 100 checks, each followed by 100 one-millisecond sleeps with DoEvents. That keeps
        /// the UI responsive for at least 10 seconds. The result is always false and the only
        /// caller ignores it.
        /// </summary>
        bool tryToConnectAndWait()
        {
            // Number of checks that will be made
            int painIntervals = 100;
            for (int painInterval = 0; painInterval < painIntervals; painInterval++)
            {
                tryToConnect();
                for (int outerRun = 0; outerRun < 100; outerRun++)
                {
                    System.Threading.Thread.Sleep(1);
                    Application.DoEvents();
                }
            }

            // The checks run for the full duration even after a connection appears. Only the final
            // state decides the warning.
            if (!foundUSBDevice && !connectedToWifi)
            {
                StepManager.ChangeStep("ConnectionWarning");
            }

            return false;
        }

        /// <summary>
        /// The flags only change from false to true, so a connection seen once stays found. USB
        /// wins when both are found.
        /// </summary>
        bool tryToConnect()
        {
            int nDesiredVID = Convert.ToInt32(CustomBootstrapperApplication.Config.GetDriverConfigStringValue("VID"), System.Globalization.CultureInfo.InvariantCulture);
            int nDesiredPID = Convert.ToInt32(CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PID"), System.Globalization.CultureInfo.InvariantCulture);
            if (!foundUSBDevice && CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PrinterHasUSB").Equals("True"))
            {
                if (StepManager.SearchContext(ContextConsts.FoundDeviceViaUSB) != null)
                {
                    foundUSBDevice = true;
                    StepManager.Context[ContextConsts.FoundDevice] = StepManager.SearchContext(ContextConsts.FoundDeviceViaUSB);
                    if (StepManager.SearchContext(ContextConsts.SerialNumberViaUSB) != null)
                    {
                        StepManager.Context[ContextConsts.SerialNumber] = StepManager.SearchContext(ContextConsts.SerialNumberViaUSB);
                    }
                }
            }

            // See network connectivity
            if (!connectedToWifi && CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PrinterHasWiFi").Equals("True"))
            {
                // This only reports that some network interface is up. It does not show that the
                // printer is reachable.
                connectedToWifi = NetworkInterface.GetIsNetworkAvailable();
            }

            if (foundUSBDevice)
            {
                StepManager.Context[ContextConsts.ConnectionType] = "USB";
                return true;
            }
            if (connectedToWifi)
            {
                StepManager.Context[ContextConsts.ConnectionType] = "Network";
                return true;
            }

            return false;
        }

        #region Suspend, resume and stop the process

        // This method should return 0 if we were able to successfully stop the steps.
        public override int OnStop()
        {
            return 0;
        }
        #endregion
    }

}
