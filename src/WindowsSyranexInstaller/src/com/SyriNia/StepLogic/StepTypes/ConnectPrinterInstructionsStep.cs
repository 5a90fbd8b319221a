/*
 * Waits on a BackgroundWorker for the printer to become reachable. Once a second, for up to 100
 * attempts, it checks for a USB device reported in Context and, for printers with WiFi, for
 * network availability, and records the connection type. If neither appears before the attempts
 * run out, the wizard moves to the ConnectionWarning screen. Because a busy worker cannot be
 * started again, OnRun cancels it and sets _restartPending, and OnWorkerCompleted starts a fresh
 * poll once the old one has ended. OnStop and the installer window's FormClosing both cancel
 * polling.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;

using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    public class ConnectPrinterInstructionsStep : StepAbstract
    {
        private BackgroundWorker connectionWorker;

        /// <summary>
        /// Written by OnRun and read by the completion handler; when set, the completion handler
        /// restarts polling instead of acting on an error.
        /// </summary>
        private volatile bool _restartPending;
        private bool foundUSBDevice;
        private bool connectedToWifi;

        public ConnectPrinterInstructionsStep(StepManager manager) : base(manager)
        {
            connectionWorker = new BackgroundWorker();
            connectionWorker.WorkerSupportsCancellation = true;
            connectionWorker.DoWork += (object s, DoWorkEventArgs e) => PollForConnection();
            connectionWorker.RunWorkerCompleted += OnWorkerCompleted;

            // Ensure background thread stops cleanly if installer window closes
            CustomBootstrapperApplication.Installer.FormClosing += (object obj, FormClosingEventArgs args) =>
            {
                if (connectionWorker.IsBusy)
                    connectionWorker.CancelAsync();
            };
        }

        public override SyranexPanel GetPanel()
        {
            return new ConnectPrinterInstructionsPanel(StepManager.Context, StepManager.Logger);
        }

        public override int OnRun()
        {
            // Reset the premature connection flag on entry
            StepManager.Context[ContextConsts.PrematureUSBFlag] = "False";

            // Any existing value, even "False", becomes "True"; only an absent key gives "False".
            if (StepManager.SearchContext(ContextConsts.DisplayUSBWarning) != null)
            {
                StepManager.Context[ContextConsts.DisplayUSBWarning] = "True";
            }
            else
            {
                StepManager.Context[ContextConsts.DisplayUSBWarning] = "False";
            }

            // RunWorkerAsync throws while the worker is busy, so a repeated entry defers the
            // restart to OnWorkerCompleted.
            if (connectionWorker.IsBusy)
            {
                _restartPending = true;
                connectionWorker.CancelAsync();
            }
            else
            {
                foundUSBDevice = false;
                connectedToWifi = false;
                connectionWorker.RunWorkerAsync();
            }

            return 0;
        }

        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                this.StepManager.Logger.Log(LogLevel.ERROR_OCC, $"Exception while polling for printer connection: {e.Error.Message}");

            // A pending restart wins over error handling: the error is only logged and polling
            // starts again with cleared flags.
            if (_restartPending)
            {
                _restartPending = false;
                foundUSBDevice = false;
                connectedToWifi = false;
                connectionWorker.RunWorkerAsync();
            }
            else if (e.Error != null)
            {
                // An exception thrown inside the poll, such as a failed config parse, ends up here
                // and moves the wizard to the ConnectionWarning screen.
                CustomBootstrapperApplication.Dispatcher.Invoke((Delegate)new Action(() => { this.StepManager.ChangeStep(ErrorScreenIds.ConnectionWarning); }));
            }
        }

        // Worker thread
        private void PollForConnection()
        {
            // 100 attempts with a one-second sleep each give roughly 100 seconds before the error
            // screen. The loop ends only when the attempts run out or on cancellation; the flags
            // decide the outcome afterwards.
            int max_attempts = 100;
            int attempt = 0;
            while (attempt < max_attempts && !connectionWorker.CancellationPending)
            {
                attempt++;
                tryToConnect();
                Thread.Sleep(1000);
            }
            // The error screen appears only when neither connection was found and nobody cancelled
            // the worker.
            if (!foundUSBDevice && !connectedToWifi && !connectionWorker.CancellationPending)
            {
                CustomBootstrapperApplication.Dispatcher.Invoke((Delegate)new Action(() => { this.StepManager.ChangeStep(ErrorScreenIds.ConnectionWarning); }));
            }
        }

        // Worker thread
        private bool tryToConnect()
        {
            // Parsed on every attempt with the invariant culture; a non-numeric value throws and
            // ends the worker with an error.
            int VID = Convert.ToInt32(CustomBootstrapperApplication.Config.GetDriverConfigStringValue("VID"), CultureInfo.InvariantCulture);
            int PID = Convert.ToInt32(CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PID"), CultureInfo.InvariantCulture);

            // USB detection reads the FoundDeviceViaUSB entry that other code puts in Context.
            // Once found, the flag stays set and the device and serial are copied into FoundDevice
            // and SerialNumber.
            if (!foundUSBDevice && CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PrinterHasUSB").Equals("True") && StepManager.SearchContext(ContextConsts.FoundDeviceViaUSB) != null)
            {
                foundUSBDevice = true;
                StepManager.Context[ContextConsts.FoundDevice] = StepManager.SearchContext(ContextConsts.FoundDeviceViaUSB);
                if (StepManager.SearchContext(ContextConsts.SerialNumberViaUSB) != null)
                {
                    StepManager.Context[ContextConsts.SerialNumber] = StepManager.SearchContext(ContextConsts.SerialNumberViaUSB);
                }
            }

            if (!connectedToWifi && CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PrinterHasWiFi").Equals("True"))
            {
                // Checks whether this machine has a network available, not whether the printer is
                // on it.
                connectedToWifi = NetworkInterface.GetIsNetworkAvailable();
            }

            // When both are present, USB wins and ConnectionType becomes "USB".
            if (foundUSBDevice)
            {
                StepManager.Context[ContextConsts.ConnectionType] = "USB";
                return true;
            }
            else if (connectedToWifi)
            {
                StepManager.Context[ContextConsts.ConnectionType] = "Network";
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int OnStop()
        {
            // Stopping cancels polling, which also suppresses the final error screen.
            if (connectionWorker != null && connectionWorker.IsBusy)
                connectionWorker.CancelAsync();
            return 0;
        }
    }
}
