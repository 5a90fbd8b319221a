/*
 * Install step action that waits for a printer on USB. Execute checks once. With no printer found,
 * it starts a BackgroundWorker that polls every 500 ms. If a printer is found after the context's
 * premature-USB flag was set, the step manager moves to "CableDetected"; otherwise the device id
 * and any serial number are stored in the step context. Step changes are marshalled to the UI
 * thread through the dispatcher, and the worker is cancelled when the installer form closes.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Linq;

using com.SyriNia.src.InstallLogic;
using com.Microsoft.Windows;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;



namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.Actions
{
    internal class ListenForUsbAction : ActionAbstract
    {
        private BackgroundWorker Worker;
        // Maximum number of consecutive exceptions allowed before giving up and showing the connection warning screen.
        private const int MaxConsecutiveFailures = 20;
        public ListenForUsbAction(XElement element) : base(element)
        {
            Worker = new BackgroundWorker();
            Worker.WorkerSupportsCancellation = true;

            // Cancellation is only requested; the loop notices it at its next CancellationPending
            // check, so it can finish the current check and its 500 ms sleep first.
            CustomBootstrapperApplication.Installer.FormClosing += (obj, args) =>
            {
                if (Worker.IsBusy)
                {
                    Worker.CancelAsync();
                }
            };
        }

        override public void Execute()
        {
            switch (CheckUSB())
            {
                case USBStatus.Disconnected:
                    // Polling runs off the UI thread; if the printer later shows up as Connected,
                    // the worker simply ends with the context already filled by CheckUSB.
                    Worker.DoWork += (s, e) => ListenForUSB();
                    Worker.RunWorkerAsync();
                    break;
                case USBStatus.ConnectedEarly:
                    // Invoke blocks until the UI thread has run the step change.
                    CustomBootstrapperApplication.Dispatcher.Invoke((Delegate)new Action(() =>
                    {
                        CustomBootstrapperApplication.Manager.ChangeStep("CableDetected");
                    }));
                    break;
                case USBStatus.Connected:
                    // Nothing more to do, because CheckUSB has already stored the device details
                    // in the context.
                    break;
            }
        }

        private USBStatus CheckUSB()
        {
            UsbPrinterHelper usbPrinterHelper = new UsbPrinterHelper(
                proxy: CustomBootstrapperApplication.proxy,
                config: CustomBootstrapperApplication.Config,
                logger: CustomBootstrapperApplication.logger);

            var printer = usbPrinterHelper.FindConnectedPrinter();
            if (printer == null)
            {
                return USBStatus.Disconnected;
            }
            // When the flag is "True" the device is reported early, and its id and serial are not
            // stored.
            if (StepManager.SearchContext(ContextConsts.PrematureUSBFlag).Equals("True"))
            {
                return USBStatus.ConnectedEarly;
            }
            StepManager.Context[ContextConsts.FoundDeviceViaUSB] = printer.DeviceId;
            if (printer.HasSerialNumber)
            {
                // Stored only when the printer reports a serial number; otherwise any earlier
                // value in the context is left as it was.
                StepManager.Context[ContextConsts.SerialNumberViaUSB] = printer.SerialNumber;
            }
            return USBStatus.Connected;
        }

        private void ListenForUSB()
        {
            try
            {
                // Polls only when the driver config value "PrinterHasUSB" is exactly "True";
                // otherwise the worker ends at once without any step change.
                if (CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PrinterHasUSB").Equals("True"))
                {
                    // Track consecutive USB check failures so we can give up instead of
                    // spinning forever if the check keeps throwing.
                    int consecutiveFailures = 0;

                    while (!Worker.CancellationPending)
                    {
                        USBStatus status;
                        try
                        {
                            status = CheckUSB();
                            // Reset by any successful check, so only an unbroken run of failures
                            // counts toward the limit.
                            consecutiveFailures = 0;
                        }
                        catch (Exception ex)
                        {
                            consecutiveFailures++;
                            CustomBootstrapperApplication.logger?.Log(
                                Logging.LogLevel.ERROR,
                                $"Exception while checking for USB device (consecutive failure {consecutiveFailures}/{MaxConsecutiveFailures}), will retry: {ex.Message}");
                            // Example: 20 failures in a row, with 19 sleeps of 500 ms between
                            // them, give up after about 9.5 s plus check time and show
                            // "ConnectionWarning".
                            if (consecutiveFailures >= MaxConsecutiveFailures)
                            {
                                // Show the connection-troubleshooting screen instead of
                                // waiting for a USB connection that never completes.
                                CustomBootstrapperApplication.logger?.Log(
                                    Logging.LogLevel.ERROR,
                                    "Giving up after too many consecutive failures while checking for USB device.");
                                CustomBootstrapperApplication.Dispatcher.Invoke((Delegate)new Action(() =>
                                {
                                    CustomBootstrapperApplication.Manager.ChangeStep("ConnectionWarning");
                                }));
                                return;
                            }
                            // A failed check counts as Disconnected, so the loop keeps polling.
                            status = USBStatus.Disconnected;
                        }

                        switch (status)
                        {
                            case USBStatus.Connected:
                                // Connected ends the worker without changing step.
                                return;
                            case USBStatus.ConnectedEarly:
                                CustomBootstrapperApplication.Dispatcher.Invoke((Delegate)new Action(() =>
                                {
                                    CustomBootstrapperApplication.Manager.ChangeStep("CableDetected");
                                }));
                                return;
                            default:
                                break;
                        }

                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures outside the per-check try, such as the config lookup; the
                // worker then ends without any step change.
                CustomBootstrapperApplication.logger?.Log(Logging.LogLevel.ERROR, $"Exception while listening for USB device: {e.Message}");
            }
        }
    }
}
