using com.Microsoft.Windows;
using InterProcessCommunication;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using WindowsSyranexInstaller.src.com.SyriNia.InstallerConfigXml;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;

namespace WindowsSyranexInstaller.src.com.SyriNia.Utils
{
    public class UsbPrinterHelper
    {
        private const int RegistryPollTimeoutSeconds = 30;
        private const int RegistryPollIntervalMs = 500;

        private readonly ISystemProxy _proxy;
        private readonly InstallerConfig _config;
        private readonly ILogger _logger;

        public UsbPrinterHelper(ISystemProxy proxy, InstallerConfig config, ILogger logger)
        {
            _proxy = proxy;
            _config = config;
            _logger = logger;
        }

        /// <summary>
        /// Scans for a USB printer device matching the configured VID and PID.
        /// </summary>
        /// <returns>The matching IUsbDevice, or null if not found.</returns>
        public IUsbDevice FindConnectedPrinter()
        {
            // Only the exact string "True" enables the USB search. "true" or "TRUE" returns null.
            if (!_config.GetDriverConfigStringValue("PrinterHasUSB").Equals("True"))
                return null;

            // int.TryParse reads decimal only. Hex forms such as "0x04B8" or "04B8" fail here and
            // return null.
            if (!int.TryParse(_config.GetDriverConfigStringValue("VID"), out int vid) ||
                !int.TryParse(_config.GetDriverConfigStringValue("PID"), out int pid))
            {
                _logger.Log(LogLevel.Error, "Invalid or missing VID/PID in installer config.");
                return null;
            }

            IList<IUsbDevice> devices = _proxy.ScanForDevices(vid);

            if (devices == null)
                return null;

            // The scan is filtered by VID. The first device whose PID matches is returned and any
            // others are ignored.
            foreach (IUsbDevice device in devices)
            {
                if (device.ProductId == pid)
                    return device;
            }

            return null;
        }

        /// <summary>
        /// Waits for the printer driver to register a device by polling the registry
        /// for the printer key until it exists or the timeout is reached.
        ///
        /// This should only be called if a USB device was connected
        ///
        /// </summary>
        /// <returns>True if the registry key was found, false if timed out.</returns>
        public bool WaitForPrinterRegistryKey()
        {
            // The key is named after ModelName, so a printer registered under another name is
            // never found.
            string modelName = _config.GetDriverConfigStringValue("ModelName");
            string printerKey = $@"SYSTEM\CurrentControlSet\Control\Print\Printers\{modelName}";

            _logger.Log(LogLevel.Analytic, $"Waiting for printer registry key: {printerKey}");

            Stopwatch timer = Stopwatch.StartNew();

            // Checks every 500 ms for up to 30 s, about 60 attempts, and blocks the calling thread
            // the whole time.
            while (timer.Elapsed.TotalSeconds < RegistryPollTimeoutSeconds)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(printerKey))
                {
                    if (key != null)
                    {
                        _logger.Log(LogLevel.Basic, "USB printer detected. Registry key found.");
                        return true;
                    }
                }

                Thread.Sleep(RegistryPollIntervalMs);
            }

            _logger.Log(LogLevel.Error, "Timed out waiting for USB printer registry key.");
            return false;
        }
    }
}
