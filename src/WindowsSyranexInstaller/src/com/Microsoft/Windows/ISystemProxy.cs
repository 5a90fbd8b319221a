using System;
using System.Collections.Generic;

namespace com.Microsoft.Windows
{
    /// <summary>
    /// The Windows calls the installer makes: elevation, its own folder, USB devices, printer
    /// drivers, TCP/IP ports and printers.
    /// </summary>
    public interface ISystemProxy
    {
        bool IsAdministrator();
        string GetExecutablePath();
        IList<IUsbDevice> ScanForDevices(int vendorId);
        bool CheckIfDriverExists(string name);
        IList<TcpIpPortInfo> GetInstalledTCPPorts();
        bool AddTCPIPPrinterPort(string portName, string address, Action<string> log);
        bool FindExistingPrinter(string model, string address, Action<string> log);
        bool CreatePrinter(string printerName, string model, string portName, Action<string> log);
    }
}
