/*
 * Implements ISystemProxy mostly by reading and writing keys under HKLM\SYSTEM\CurrentControlSet
 * directly. USB devices are listed from the Enum\USB tree, and the driver check looks only at the
 * x64 version-3 driver key. Ports and printers are both created and found as subkeys of the print
 * control key. FindExistingPrinter builds on GetInstalledTCPPorts, matching a printer's Port value
 * to a port's name and then that port's host to the address. The two writing methods catch every
 * exception, report it through the log callback and return false, while the reading methods let
 * exceptions pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;

namespace com.Microsoft.Windows
{
    /// <summary>
    /// Reads and writes the registry keys Windows keeps for USB devices, printer drivers, ports
    /// and printers.
    /// </summary>
    public class WindowsProxy : ISystemProxy
    {
        private const string UsbKey = @"SYSTEM\CurrentControlSet\Enum\USB";
        private const string PrintKey = @"SYSTEM\CurrentControlSet\Control\Print\";
        /// <summary>
        /// Only the x64, version-3 driver store is consulted, so a driver installed only for
        /// another environment reads as missing.
        /// </summary>
        private const string DriversKey = PrintKey + @"Environments\Windows x64\Drivers\Version-3\";
        private const string PortsKey = PrintKey + @"Monitors\Standard TCP/IP Port\Ports";
        /// <summary>
        /// PrintersKey and PortsKey get a backslash added before a name, while DriversKey already
        /// ends in one and takes the name directly.
        /// </summary>
        private const string PrintersKey = PrintKey + "Printers";

        /// <summary>
        /// Each call returns a new instance; the class keeps no fields, so any instance serves.
        /// </summary>
        public static ISystemProxy GetSystemProxy()
        {
            return new WindowsProxy();
        }

        public bool IsAdministrator()
        {
            // The identity is disposed once the role check on the current process token is done.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public string GetExecutablePath()
        {
            // This is the folder of the assembly that holds this class, which is not necessarily
            // the folder of the process's entry executable.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        // Device keys are named VID_xxxx&PID_yyyy[&MI_zz] in hex, one subkey per device instance.
        public IList<IUsbDevice> ScanForDevices(int vendorId)
        {
            List<IUsbDevice> devices = new List<IUsbDevice>();
            using (RegistryKey usb = Registry.LocalMachine.OpenSubKey(UsbKey))
            {
                if (usb == null)
                    return devices;
                foreach (string hardwareId in usb.GetSubKeyNames())
                {
                    string[] ids = hardwareId.Split('&');
                    // For vendor 0x04B8 the first part must be VID_04B8, since X4 pads to four
                    // upper-case hex digits and the comparison ignores case; names with fewer than
                    // two parts are skipped.
                    if (ids.Length < 2 || !ids[0].Equals($"VID_{vendorId:X4}", StringComparison.OrdinalIgnoreCase) ||
                        !ids[1].StartsWith("PID_", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // Example: PID_0E28 gives Substring(4) "0E28", which parses as hex to 3624; an
                    // MI_ part, if present, is a third part and is ignored.
                    int productId = Convert.ToInt32(ids[1].Substring(4), 16);
                    using (RegistryKey device = usb.OpenSubKey(hardwareId))
                    {
                        // Each instance subkey becomes one device. Several instances of one
                        // product give several entries, and MI_ keys sharing a product id are
                        // listed separately under that id.
                        foreach (string instanceId in device.GetSubKeyNames())
                            devices.Add(new UsbDevice(productId, $@"USB\{hardwareId}\{instanceId}", instanceId));
                    }
                }
            }
            // The list is empty when the USB key is absent or no vendor key matches.
            return devices;
        }

        public bool CheckIfDriverExists(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DriversKey + name))
            {
                return key != null;
            }
        }

        // Windows keeps a port's address in HostName, or in IPAddress when it was given as an IP.
        public IList<TcpIpPortInfo> GetInstalledTCPPorts()
        {
            List<TcpIpPortInfo> ports = new List<TcpIpPortInfo>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PortsKey))
            {
                if (key == null)
                    return ports;
                foreach (string name in key.GetSubKeyNames())
                {
                    using (RegistryKey port = key.OpenSubKey(name))
                    {
                        // An empty HostName falls back to IPAddress, and a missing IPAddress falls
                        // back to "", so a result's HostName is null only if IPAddress holds a
                        // non-string value.
                        string hostName = port.GetValue("HostName") as string;
                        ports.Add(new TcpIpPortInfo(name, string.IsNullOrEmpty(hostName) ? port.GetValue("IPAddress", "") as string : hostName));
                    }
                }
            }
            return ports;
        }

        // A RAW port on 9100.
        public bool AddTCPIPPrinterPort(string portName, string address, Action<string> log)
        {
            try
            {
                // CreateSubKey also opens an existing key, so a port of the same name has its
                // values overwritten instead of causing a failure.
                using (RegistryKey port = Registry.LocalMachine.CreateSubKey(PortsKey + "\\" + portName))
                {
                    port.SetValue("Protocol", 1, RegistryValueKind.DWord);
                    // Both values get the same address, so GetInstalledTCPPorts reads it back from
                    // HostName.
                    port.SetValue("HostName", address);
                    port.SetValue("IPAddress", address);
                    port.SetValue("PortNumber", 9100, RegistryValueKind.DWord);
                }
                log($"Added TCP/IP port '{portName}' for {address}.");
                return true;
            }
            catch (Exception ex)
            {
                log($"Adding TCP/IP port '{portName}' failed: {ex.Message}");
                return false;
            }
        }

        // True when a printer of that driver sits on a port whose host is the address.
        public bool FindExistingPrinter(string model, string address, Action<string> log)
        {
            // The port list is read once, before the printer loop, and reused for every printer.
            IList<TcpIpPortInfo> ports = GetInstalledTCPPorts();
            using (RegistryKey printers = Registry.LocalMachine.OpenSubKey(PrintersKey))
            {
                if (printers == null)
                    return false;
                foreach (string name in printers.GetSubKeyNames())
                {
                    using (RegistryKey printer = printers.OpenSubKey(name))
                    {
                        string portName = printer.GetValue("Port") as string;
                        // The driver comparison is ordinal, case-sensitive and false for a missing
                        // value. The port name match ignores case, but the host must equal the
                        // address exactly, so a host name and its IP never match each other.
                        if (model.Equals(printer.GetValue("Printer Driver")) &&
                            ports.Any(port => port.Name.Equals(portName, StringComparison.OrdinalIgnoreCase) && port.HostName.Equals(address)))
                        {
                            log($"Found printer '{printer.GetValue("Name")}' on port '{portName}'.");
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool CreatePrinter(string printerName, string model, string portName, Action<string> log)
        {
            try
            {
                // As with ports, an existing printer key of that name is reused and only its Name,
                // Port and Printer Driver values are written.
                using (RegistryKey printer = Registry.LocalMachine.CreateSubKey(PrintersKey + "\\" + printerName))
                {
                    printer.SetValue("Name", printerName);
                    printer.SetValue("Port", portName);
                    printer.SetValue("Printer Driver", model);
                }
                log($"Created printer '{printerName}' with driver '{model}' on port '{portName}'.");
                return true;
            }
            catch (Exception ex)
            {
                log($"Creating printer '{printerName}' failed: {ex.Message}");
                return false;
            }
        }

        // Windows uses the serial number as instance id; an id holding '&' was made up by Windows.
        private class UsbDevice : IUsbDevice
        {
            public int ProductId { get; }
            public string DeviceId { get; }
            /// <summary>
            /// Example: instance id 6&amp;1A2B3C&amp;0&amp;1 holds '&amp;' and so counts as having
            /// no serial, while ABC123 counts as a serial.
            /// </summary>
            public bool HasSerialNumber => !SerialNumber.Contains("&");
            public string SerialNumber { get; }

            public UsbDevice(int productId, string deviceId, string instanceId)
            {
                ProductId = productId;
                DeviceId = deviceId;
                // SerialNumber holds the instance id whether or not HasSerialNumber is true.
                SerialNumber = instanceId;
            }
        }
    }
}
