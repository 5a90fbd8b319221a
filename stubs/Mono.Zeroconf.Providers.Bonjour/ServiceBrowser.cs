// Stand-in for Mono.Zeroconf.Providers.Bonjour.ServiceBrowser (the Bonjour provider of
// Mono.Zeroconf, served nowhere): browsing and resolving are handed on to Avahi through
// avahi-utils' avahi-browse, whose parsable output it reads.
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;

namespace Mono.Zeroconf.Providers.Bonjour
{
    public class ServiceBrowser
    {
        private readonly Dictionary<string, BrowseService> services = new Dictionary<string, BrowseService>();
        private Process process;

        public event ServiceBrowseEventHandler ServiceAdded;

        public void Browse(uint interfaceIndex, AddressProtocol addressProtocol, string regtype, string domain)
        {
            // -p parsable, -r resolving, -k raw service types; the browse runs until Stop.
            string protocol = addressProtocol == AddressProtocol.IPv4 ? " -4" : addressProtocol == AddressProtocol.IPv6 ? " -6" : "";
            var start = new ProcessStartInfo("avahi-browse", $"-p -r -k{protocol} -d {domain} {regtype}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            process = new Process { StartInfo = start };
            process.OutputDataReceived += (o, args) => { if (args.Data != null) Read(args.Data.Split(';')); };
            process.Start();
            process.BeginOutputReadLine();
            // The browse ends with the installer, as Bonjour's does.
            System.AppDomain.CurrentDomain.ProcessExit += (o, args) => Stop();
        }

        // "+;iface;proto;name;type;domain" is a service found, "=;...;host;address;port;txt" one
        // resolved; each comes once per interface and protocol.
        private void Read(string[] fields)
        {
            if (fields.Length < 6 || (fields[0] != "+" && fields[0] != "="))
                return;
            string name = BrowseService.Unescape(fields[3]);
            BrowseService service;
            bool added;
            lock (services)
            {
                added = !services.TryGetValue(name, out service);
                if (added)
                    services[name] = service = new BrowseService(name, fields[4], fields[5]);
            }
            if (added)
                ServiceAdded?.Invoke(this, new ServiceBrowseEventArgs(service));
            if (fields[0] == "=" && fields.Length >= 9)
                service.AddAddress(fields[6], IPAddress.Parse(fields[7]), short.Parse(fields[8]));
        }

        public void Stop()
        {
            try
            {
                if (process != null && !process.HasExited)
                    process.Kill();
            }
            catch (System.InvalidOperationException)
            {
                // it ended on its own meanwhile
            }
        }
    }
}
