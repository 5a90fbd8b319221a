/*
 * Sets up a network printer from either a manually entered address or a Bonjour service found on
 * the local network. OnRun picks the path from Context. The manual path creates the port on a pool
 * task. The Bonjour path browses for "_pdl-datastream._tcp" services, resolves the one named like
 * the selected device, and prefers its ".local" hostname when it answers a ping. CreatePrinterPort
 * then installs the printer and checks that a matching TCP port exists; on failure or exception
 * the wizard moves to the ConnectionWarning screen. Each run owns a cancellation token, and OnStop
 * cancels it so work finishing after the user leaves does not change the step.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;

using Mono.Zeroconf;
using Mono.Zeroconf.Providers.Bonjour;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    public class ConnectNetworkStep : StepAbstract
    {
        /// <summary>
        /// Recorded as the "InstallType" statistic only when the port is confirmed; set to
        /// "ManualIP" or "Bonjour" just before CreatePrinterPort runs.
        /// </summary>
        private string installMethod = "Neither";
        private Mono.Zeroconf.Providers.Bonjour.ServiceBrowser browser;

        /// <summary>
        /// Replaced on every OnRun; closures capture the token of their own run, so cancelling
        /// reaches exactly the work that run started.
        /// </summary>
        private CancellationTokenSource _networkCts;

        public ConnectNetworkStep(StepManager manager) : base(manager) { }
        public override SyranexPanel GetPanel()
        {
            return new ConnectNetworkPanel(StepManager.Context, StepManager.Logger);
        }
        public override int OnRun()
        {
            // Cancelling the previous run first stops its pending redirects before a new token is
            // issued.
            _networkCts?.Cancel();
            _networkCts?.Dispose();
            _networkCts = new CancellationTokenSource();
            CancellationToken token = _networkCts.Token;

            // A stored device IP takes priority over Bonjour. The Bonjour path itself writes the
            // resolved address under this key in the static Context, so a later run finds it here.
            var manualIP = StepManager.SearchContext(ContextConsts.SelectedDeviceIP);
            if (manualIP != null)
            {
                installMethod = "ManualIP";
                // Runs off the calling thread because CreatePrinterPort can sleep and calls
                // Dispatcher.Invoke; a token already cancelled before start keeps the task from
                // running.
                Task.Run(() => CreatePrinterPort(manualIP, token), token);
            }
            else if ("True".Equals(StepManager.SearchContext(ContextConsts.BonjourDetected)))
            {
                // Stopping the old browser keeps two browsers from both raising ServiceAdded.
                browser?.Stop();
                browser = new Mono.Zeroconf.Providers.Bonjour.ServiceBrowser();
                browser.ServiceAdded += (o, args) => Browser_ServiceAdded(o, args, token);
                browser.Browse(0, AddressProtocol.Any, "_pdl-datastream._tcp", "local");
            }
            return 0;
        }

        // Gets called when the ServiceBrowser finds a service
        // on our network that publishes itself as "_pdl-datastream._tcp"
        private void Browser_ServiceAdded(object o, Mono.Zeroconf.ServiceBrowseEventArgs args, CancellationToken token)
        {
            // The model name is the "BonjourName" config value, or "ModelName" when that is
            // absent, and is used below to strip the prefix from the device name.
            string printerName = StepManager.SearchContext(ContextConsts.SelectedDeviceName);
            string model = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("BonjourName");

            if (model == null)
            {
                model = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName");
            }
                

            Mono.Zeroconf.Providers.Bonjour.ServiceBrowseEventArgs e = args as Mono.Zeroconf.Providers.Bonjour.ServiceBrowseEventArgs;
            // Find the matching printer of the same name as an exported printer
            // on the network
            StepManager.Logger.Log(LogLevel.DEBUG_INFO, $"Found Service: {e.Service.Name}");
            // The Resolved handler is attached before Resolve is called, so the resolution result
            // cannot be missed.
            e.Service.Resolved += (o2, args2) =>
            {
                try
                {
                    IResolvableService s = args2.Service;
                    // Takes the first resolved address, and builds a hostname from the service
                    // name with spaces turned into hyphens: "My Printer" becomes
                    // "My-Printer.local".
                    string ipAddress = s.HostEntry.AddressList[0].ToString();
                    string hostname = s.Name.Replace(" ", "-") + ".local";

                    try
                    {
                        using (Ping ping = new Ping())
                        {
                            // Waits up to 5000 ms; on success the ".local" name replaces the IP,
                            // and on failure or exception the IP is kept and the reason is logged.
                            PingReply reply = ping.Send(hostname, 5000);
                            if (reply.Status == IPStatus.Success)
                            {
                                // Use .local address to get direct connection
                                ipAddress = hostname;
                            }
                            else
                            {
                                this.StepManager.Logger.Log(LogLevel.ERROR_OCC, $"Ping to {hostname} failed with status: {reply.Status}. Using resolved IP {ipAddress}.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.StepManager.Logger.Log(LogLevel.ERROR_OCC, $"Exception occurred while pinging {hostname}: {ex.Message}. Using resolved IP {ipAddress}.");
                    }

                    StepManager.Context[ContextConsts.SelectedDeviceIP] = ipAddress;
                    // The serial number is the device name minus "<model>-", so with model "ABC"
                    // the name "ABC-12345" gives "12345".
                    StepManager.Context[ContextConsts.SerialNumber] = printerName.Replace($"{model}-", "");

                    installMethod = "Bonjour";
                    CreatePrinterPort(StepManager.Context[ContextConsts.SelectedDeviceIP], token);
                }
                catch (Exception ex)
                {
                    // Any failure while resolving leads to the ConnectionWarning screen unless the
                    // step was already stopped.
                    this.StepManager.Logger.Log(LogLevel.ERROR_OCC, $"Exception while resolving Bonjour service: {ex.Message}");
                    if (!token.IsCancellationRequested)
                        CustomBootstrapperApplication.Dispatcher.Invoke((Delegate)new Action(() => { this.StepManager.ChangeStep(ErrorScreenIds.ConnectionWarning); }));
                }
            };

            // Only the service whose name equals the selected device name exactly is resolved;
            // others are just logged.
            if (e.Service.Name.Equals(printerName))
                e.Service.Resolve();
        }

        // Sets up the network printer for the given address and checks
        // that a matching TCP port has been installed
        private void CreatePrinterPort(string ipAddress, CancellationToken token = default)
        {
            // Assigned on both the success path and the catch path, so the check below always sees
            // a value.
            bool isAdded;
            try
            {
                // Falls back to the configured model name when no device name was selected.
                string deviceName = StepManager.SearchContext(ContextConsts.SelectedDeviceName);
                string modelName = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName");

                if (deviceName == null)
                {
                    deviceName = modelName;
                }

                NetworkPrinterHelper npHelper = new NetworkPrinterHelper(CustomBootstrapperApplication.proxy, CustomBootstrapperApplication.Config, this.StepManager.Logger);
                // Success needs both the helper's result and an installed TCP port whose HostName
                // equals this exact string, so a port stored under the IP does not match a
                // ".local" name. The && skips the port query when setup fails.
                isAdded = npHelper.SetupNetworkPrinter(ipAddress, deviceName) && CustomBootstrapperApplication.proxy.GetInstalledTCPPorts().ToArray().Where(portInfo => portInfo.HostName.Equals(ipAddress)).Any();

                if (isAdded)
                {
                    // NetworkPortOpened and the statistic are only written when the port was
                    // confirmed.
                    StepManager.Context[ContextConsts.NetworkPortOpened] = "True";

                    CustomBootstrapperApplication.Analytics.SendStatistic("InstallType", installMethod);
                }
            }
            catch (Exception ex)
            {
                this.StepManager.Logger.Log(LogLevel.ERROR_OCC, $"Exception while setting up network printer for {ipAddress}: {ex.Message}");
                isAdded = false;
            }

            if (!isAdded)
            {
                // Waits a second, then checks the token, so leaving the step during setup or the
                // wait suppresses the error screen; Dispatcher.Invoke runs ChangeStep on the
                // dispatcher thread.
                Thread.Sleep(1000);
                if (!token.IsCancellationRequested)
                    CustomBootstrapperApplication.Dispatcher.Invoke((Delegate)new Action(() => { this.StepManager.ChangeStep(ErrorScreenIds.ConnectionWarning); }));
            }
                
        }

        public override int OnStop()
        {
            // Cancels this run's token and stops browsing; a CreatePrinterPort call already in
            // progress still finishes, but its error redirect is skipped.
            _networkCts?.Cancel();
            browser?.Stop();
            browser = null;
            return 0;
        }
    }
}
