using System;
using System.Net.NetworkInformation;
using Mono.Zeroconf;
using Mono.Zeroconf.Providers.Bonjour;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Forms;
using System.Linq;
using com.Microsoft.Windows;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    /// <summary>
    /// Creates the printer's TCP/IP port and print queue, either for an IP entered by hand or for
    /// the device picked during the Bonjour browse. Any failure sends the user to the
    /// ConnectionWarning step.
    /// </summary>
    public class ConnectNetworkStep : StepAbstract
    {
        Mono.Zeroconf.Providers.Bonjour.ServiceBrowser browser;

        /// <summary>
        /// Sent as the "InstallType" statistic once a port is confirmed. It stays "Neither" unless
        /// one of the two paths in OnRun sets it.
        /// </summary>
        string installMethod = "Neither";


        public ConnectNetworkStep(StepManager manager)
          : base(manager)
        {
        }

        // The panel associated with this step.
        public override SyranexPanel GetPanel()
        {
            return new ConnectNetworkPanel(StepManager.Context, StepManager.Logger);
        }

        public override int OnRun()
        {
            // A manually entered IP takes priority. Bonjour is used only when no IP is stored in
            // the context.
            if (StepManager.SearchContext(ContextConsts.SelectedDeviceIP) != null)
            {
                installMethod = "ManualIP";
                CreatePrinterPort(StepManager.SearchContext(ContextConsts.SelectedDeviceIP));
            }
            else if(StepManager.SearchContext(ContextConsts.BonjourDetected).Equals("True"))
            {
                // The browse is asynchronous, so the port is created later from the resolve
                // callback and OnRun returns before any port exists.
                browser = new Mono.Zeroconf.Providers.Bonjour.ServiceBrowser();
                browser.ServiceAdded += Browser_ServiceAdded;
                // Uses the same service type and domain as NetworkConnectionsStep, so the names
                // the user chose from appear here too.
                browser.Browse(0, AddressProtocol.Any, "_pdl-datastream._tcp", "local");
            }
			
            return 0;
        }
      
        /// <summary>
        /// Runs for every advertised service. Only the service whose name exactly equals the
        /// selected device name is resolved.
        /// </summary>
        void Browser_ServiceAdded(object o, Mono.Zeroconf.ServiceBrowseEventArgs args)
        {
            string deviceName = StepManager.SearchContext(ContextConsts.SelectedDeviceName);

            // BonjourName falls back to ModelName, the same prefix NetworkConnectionsStep uses to
            // filter devices.
            string printerName = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("BonjourName");
            if (printerName == null)
            {
                printerName = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName");
            }

            Mono.Zeroconf.Providers.Bonjour.ServiceBrowseEventArgs mdnsArg = args as Mono.Zeroconf.Providers.Bonjour.ServiceBrowseEventArgs;
            StepManager.Logger.Log(LogLevel.TRACE, string.Format("Found Service: {0}", args.Service.Name));

            // The handler is attached before Resolve is called, so the result is not missed.
            mdnsArg.Service.Resolved += (object o2, ServiceResolvedEventArgs args2) =>
            {
                IResolvableService serv = args2.Service;
                // Only the first resolved address is kept. It is used when the ".local" hostname
                // does not answer a ping.
                string ipAddress = serv.HostEntry.AddressList[0].ToString();

                // Get hostname to prefer over IP address
                string resolvedHostname = serv.Name.Replace(" ", "-") + ".local";

                // Try pinging the hostname first
                try
                {
                    using (var ping = new Ping())
                    {
                        PingReply reply = ping.Send(resolvedHostname, 5000); // 5 second timeout
                        if (reply.Status == IPStatus.Success)
                        {
                            // Successfully pinged the hostname, prefer this
                            ipAddress = resolvedHostname;
                        }
                        else
                        {
                            // Ping to hostname failed, use resolved IP instead
                            StepManager.Logger.Log(
                                LogLevel.ERROR,
                                string.Format("Ping to {0} failed with status: {1}. Using resolved IP {2}.", resolvedHostname, reply.Status, ipAddress)
                            );
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Ping failed (host unreachable), use resolved IP instead
                    StepManager.Logger.Log(
                        LogLevel.ERROR,
                        $"Exception occurred while pinging {resolvedHostname}: {ex.Message}. Using resolved IP {ipAddress}."
                    );
                }

                // The value stored here may be a ".local" hostname rather than an IP, and later
                // steps read it from the context.
                StepManager.Context[ContextConsts.SelectedDeviceIP] = ipAddress;
                // Strips the "<name>-" prefix to get the serial. For example, device
                // "Model-X-1234" with name "Model-X" gives "1234".
                StepManager.Context[ContextConsts.SerialNumber] = deviceName.Replace(printerName + "-","");
                installMethod = "Bonjour";
                CreatePrinterPort(StepManager.Context[ContextConsts.SelectedDeviceIP]);
                
            };

            // Match the selected name using an exact match
            if (mdnsArg.Service.Name.Equals(deviceName))
            {
                mdnsArg.Service.Resolve();
            }
        }


        /// <summary>
        /// Reuses an existing printer for this model and address. Otherwise it adds a port and then
        /// the queue. Success also requires an installed TCP port whose host name equals the
        /// address.
        /// </summary>
        private void CreatePrinterPort(string ipAddress)
        {
            // Use the selected device name if available, otherwise fall back to the Model Name if present
            string printerName = StepManager.SearchContext(ContextConsts.SelectedDeviceName);
            string modelName = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName");
            if (printerName == null)
            {
                printerName = modelName;
            }

            ISystemProxy proxy = CustomBootstrapperApplication.proxy;
            bool success = false;

            // An existing printer counts as success, so running again does not add a second port.
            if (proxy.FindExistingPrinter(modelName, ipAddress))
            {
                StepManager.Logger.Log(LogLevel.DEBUG, modelName + " printer for IP " + ipAddress + " already exists.");
                success = true;
            }
            else
            {
                String portName = printerName + "_" + ipAddress + "_Port";

                if (proxy.AddTCPIPPrinterPort(portName, ipAddress))
                {
                    if (proxy.CreatePrinter(printerName, modelName, portName))
                    {
                        success = true;
                        StepManager.Logger.Log(LogLevel.DEBUG, "Successfully created TCP/IP port '" + portName + "' and printer for IP " + ipAddress + ".");
                    }
                    else
                    {
                        StepManager.Logger.Log(LogLevel.ERROR, "Failed to create printer on new port '" + portName + "'.");
                    }
                }
                else
                {
                    StepManager.Logger.Log(LogLevel.ERROR, "Failed to create TCP/IP port '" + portName + "' for IP " + ipAddress + ".");
                }
            }

            // The comparison is exact. A port registered by IP does not match a hostname address,
            // and the reverse is also true.
            if (success && proxy.GetInstalledTCPPorts().ToArray().Where(portInfo => portInfo.HostName.Equals(ipAddress)).Any())
            {
                StepManager.Context[ContextConsts.NetworkPortOpened] = "True";
                CustomBootstrapperApplication.Analytics.SendStatistic("InstallType", installMethod);
            }
            else
            {
                // Short pause before switching to the warning screen.
                Thread.Sleep(1000);
                // No socket exists, match is not found, or printer was not created.
                StepManager.ChangeStep("ConnectionWarning");
            }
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
