using System;
using System.ComponentModel;
using System.Xml.Linq;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.Actions
{
    /// <summary>
    /// Looks for a USB device that matches the configured vendor and product IDs, and polls in the
    /// background if none is attached yet.
    /// </summary>
    class ListenForUsbAction : ActionAbstract
    {
        public int UsbVid { get; set; }
        public int UsbPid { get; set; }
        BackgroundWorker Worker;

        public ListenForUsbAction(XElement element) : base(element)
        {
            // Cancellation support lets the FormClosing handler below stop the polling loop.
            Worker = new BackgroundWorker();
            Worker.WorkerSupportsCancellation = true;

            // Be certain to cancel the worker thread when the form is closed
            CustomBootstrapperApplication.Installer.FormClosing += (obj, args) =>
            {
                if (Worker.IsBusy)
                {
                    Worker.CancelAsync();
                }
            };
        }


        public override void Execute()
        {
            // PID and VID are parsed as decimal integers, so a missing or non-numeric config value
            // throws.
            UsbPid = int.Parse(CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PID"));
            UsbVid = int.Parse(CustomBootstrapperApplication.Config.GetDriverConfigStringValue("VID"));

            switch (CheckUSB())
            {
                case USBStatus.Connected:
                    break;
                case USBStatus.ConnectedEarly:
                    // The step change goes through the dispatcher because it touches the UI.
                    CustomBootstrapperApplication.Dispatcher.Invoke(() =>
                    {
                        CustomBootstrapperApplication.Manager.ChangeStep("CableDetected");
                    });
                    break;
                case USBStatus.Disconnected:
                    // Polling runs on a background thread so the wizard stays responsive while it
                    // waits for the cable.
                    Worker.DoWork += (s, e) =>
                    {
                        ListenForUSB();
                    };
                    Worker.RunWorkerAsync();
                    break;
            }

        }

        private USBStatus CheckUSB()
        {
            // Devices are filtered by vendor ID here, and the product ID is matched in the loop.
            var devices = CustomBootstrapperApplication.proxy.ScanForDevices(UsbVid);
            if (devices != null)
            {
                foreach (var device in devices)
                {
                    CustomBootstrapperApplication.Installer.mLogger.Log(WindowsSyranexInstaller.src.com.SyriNia.Logging.LogLevel.Debug, string.Format("{0} {1:X4} {2:X4}, {3} Class: {4} SubClass: {5}",
                        device.Name, device.VendorId, device.ProductId, device.DeviceId, device.ClassCode, device.SubClassCode));

                    // search for the device that matches our PID
                    if (device.ProductId == UsbPid)
                    {
                        // A cable plugged in before the prompt jumps to the CableDetected step
                        // instead of recording the device.
                        if (StepManager.SearchContext(ContextConsts.PrematureUSBFlag).Equals("True"))
                        {
                            return USBStatus.ConnectedEarly;
                        }

                        // The device ID, and the serial number when present, are stored in the
                        // context for later steps.
                        StepManager.Context[ContextConsts.FoundDeviceViaUSB] = device.DeviceId;
                        if (device.HasSerialNumber)
                        {
                            StepManager.Context[ContextConsts.SerialNumberViaUSB] = device.SerialNumber;
                        }

                        return USBStatus.Connected;
                    }
                }
            }
            return USBStatus.Disconnected;
        }


        private void ListenForUSB()
        {
            // Continually check until a device is detected.
            var printerHasUSB = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PrinterHasUSB");
            // When the printer is configured without USB there is no polling, and the worker ends
            // at once.
            if (printerHasUSB.Equals("True"))
            {
                // Loops until a matching device appears or the closing form cancels the worker.
                while (!Worker.CancellationPending)
                {
                    switch (CheckUSB())
                    {
                        case USBStatus.Connected:
                            return;
                        case USBStatus.ConnectedEarly:
                            // Invoke is required because this runs on the worker thread.
                            CustomBootstrapperApplication.Dispatcher.Invoke(() =>
                            {
                                CustomBootstrapperApplication.Manager.ChangeStep("CableDetected");
                            });
                            return;
                        case USBStatus.Disconnected:

                            break;
                    }
                }
            }
        }
    }
}
