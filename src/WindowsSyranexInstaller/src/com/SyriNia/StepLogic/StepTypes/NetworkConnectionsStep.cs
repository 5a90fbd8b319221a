/*
 * On entry, looks for a running Windows service named Bonjour Service and sets BonjourDetected to
 * True if one is found. When the driver config also says the printer has WiFi, it starts a
 * Zeroconf browse for _pdl-datastream._tcp services in the local domain. Each found service whose
 * name starts with the configured Bonjour or model name is Base64-encoded and added to the
 * comma-joined AvailableDevices context value. Without a running service, it sets BonjourDetected
 * to False and switches to EnterIP. Leaving the step stops any browser that was started.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using Mono.Zeroconf;
using Mono.Zeroconf.Providers.Bonjour;
using Microsoft.Win32;
using System.ServiceProcess;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    public class NetworkConnectionsStep : StepAbstract
    {
        /// <summary>
        /// Created only when Bonjour is running, so OnStop checks it for null on the EnterIP path.
        /// </summary>
        Mono.Zeroconf.Providers.Bonjour.ServiceBrowser browser;

        /// <summary>
        /// Grows across callbacks and is never cleared, so a service reported twice is listed
        /// twice.
        /// </summary>
        List<string> foundDevices = new List<string>();

        public NetworkConnectionsStep(StepManager manager)
            : base(manager)
        {
            // nothing to do here
        }

        // The panel associated with this step.
        public override SyranexPanel GetPanel()
        {
            return new NetworkConnectionsPanel(StepManager.Context, StepManager.Logger);
        }

        public override int OnRun()
        {
            // Check if Bonjour service is available, if it is, browse for available printers.
            ServiceController[] allServices = ServiceController.GetServices();
            foreach (var item in allServices)
            {
                // Service names are case-insensitive, and Mono's registry keeps them in lower case.
                if (item.ServiceName.Equals("Bonjour Service", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceController bonjourService = new ServiceController("Bonjour Service");
                    Boolean running = bonjourService.Status == ServiceControllerStatus.Running;
                    bonjourService.Dispose();
                    // A matching service that is not running lets the loop continue to the EnterIP
                    // fallback.
                    if (running)
                    {
                        browser = new Mono.Zeroconf.Providers.Bonjour.ServiceBrowser();
                        // Browsing starts only when PrinterHasWiFi is exactly "True"; otherwise
                        // BonjourDetected is still set but nothing is collected.
                        string printerHasWiFi;

                        // Find bonjour name or model if it has one, otherwise browse for everything
                        if ((printerHasWiFi = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("PrinterHasWiFi")) != null && printerHasWiFi.Equals("True")) {
                            browser.ServiceAdded += Browser_ServiceAdded;
                            browser.Browse(0, AddressProtocol.Any, "_pdl-datastream._tcp", "local");
                            this.StepManager.Logger.Log(LogLevel.TRACE, "Browser Started");
                        }

                        StepManager.Context[ContextConsts.BonjourDetected] = "True";
                        Array.ForEach(allServices, service => service.Dispose());
                        return 0;
                    }
                }
            }
            Array.ForEach(allServices, service => service.Dispose());
            StepManager.Context[ContextConsts.BonjourDetected] = "False";
            StepManager.ChangeStep("EnterIP");
            return 0;
        }

        /// <summary>
        /// Runs once for each service the browser reports. The match uses StartsWith, so a
        /// configured name of "Printer" also matches "Printer Lobby".
        /// </summary>
        private void Browser_ServiceAdded(object o, Mono.Zeroconf.ServiceBrowseEventArgs args)
        {
            // Prefer bonjour name, or model name for searching.
            var bonjourName = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("BonjourName");
            if (bonjourName == null)
            {
                bonjourName = CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName");
            }

            // dump information to the log
            this.StepManager.Logger.Log(LogLevel.TRACE, string.Format("Found Service: {0}", args.Service.Name));
            // Match the bonjour name if exists
            if (null != bonjourName && args.Service.Name.StartsWith(bonjourName))
            {
                // Base64 output holds no commas, so each name stays one entry in the
                // comma-separated list.
                string base64Name = Convert.ToBase64String(Encoding.UTF8.GetBytes(args.Service.Name));
                foundDevices.Add(base64Name ?? "");
                StepManager.Context["AvailableDevices"] = String.Join(",", foundDevices.ToArray());
            }
        }


        public override int OnStop()
        {
            if (null != browser)
            {
                browser.Stop();
                this.StepManager.Logger.Log(LogLevel.TRACE, "Browser Stopped");
            }

            return 0;
        }
    }

}
