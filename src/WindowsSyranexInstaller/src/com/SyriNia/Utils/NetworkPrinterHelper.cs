/*
 * Adds a network printer for the configured model at a given IP address through the system proxy.
 * It first checks whether a printer of that model already exists at the address and stops with
 * success if one does. Otherwise it creates a TCP/IP port, then a printer bound to that port, and
 * stops at the first step that fails. Each step logs through the injected logger, and the result
 * tells whether a printer is in place.
 */
using com.Microsoft.Windows;
using InterProcessCommunication;
using System.Net.Configuration;
using WindowsSyranexInstaller.src.com.SyriNia.InstallerConfigXml;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;

namespace WindowsSyranexInstaller.src.com.SyriNia.Utils
{
    public class NetworkPrinterHelper
    {
        private readonly ISystemProxy _proxy;
        private readonly InstallerConfig _config;
        private readonly ILogger _logger;

        public NetworkPrinterHelper(ISystemProxy proxy, InstallerConfig config, ILogger logger)
        {
            _proxy = proxy;
            _config = config;
            _logger = logger;
        }

        /// <summary>
        /// deviceName defaults to the configured ModelName. The model name, not deviceName, is what
        /// both the existing-printer check and the new printer's model use.
        /// </summary>
        public bool SetupNetworkPrinter(string ipAddress, string deviceName = null)
        {
            string modelName = _config.GetDriverConfigStringValue("ModelName");

            if (deviceName == null)
                deviceName = modelName;

            // Check if an existing printer already exists at this IP
            if (_proxy.FindExistingPrinter(modelName, ipAddress, msg => _logger.Log(LogLevel.Basic, msg)))
            {
                _logger.Log(LogLevel.Mandatory, $"{modelName} printer for IP {ipAddress} already exists.");
                return true;
            }

            // The port name joins device name and address, as in {deviceName}_{ipAddress}_Port, so
            // each pair of device and address gets its own port.
            string portName = $"{deviceName}_{ipAddress}_Port";

            if (!_proxy.AddTCPIPPrinterPort(portName, ipAddress, msg => _logger.Log(LogLevel.Basic, msg)))
            {
                _logger.Log(LogLevel.Basic, $"Failed to create TCP/IP port '{portName}' for IP {ipAddress}.");
                return false;
            }

            // The printer is created only after its port exists, since it is bound to portName.
            if (!_proxy.CreatePrinter(deviceName, modelName, portName, msg => _logger.Log(LogLevel.Basic, msg)))
            {
                _logger.Log(LogLevel.Basic, $"Failed to create printer on new port '{portName}'.");
                return false;
            }

            _logger.Log(LogLevel.Mandatory, $"Successfully created TCP/IP port '{portName}' and printer for IP {ipAddress}.");
            return true;
        }
    }
}
