// Stand-in for Mono.Zeroconf.Providers.Bonjour.ServiceBrowser (the Bonjour provider of
// Mono.Zeroconf, served nowhere): browsing and resolving are handed on to the Avahi provider.
namespace Mono.Zeroconf.Providers.Bonjour
{
    public class ServiceBrowser
    {
        private readonly Mono.Zeroconf.Providers.AvahiDBus.ServiceBrowser browser = new Mono.Zeroconf.Providers.AvahiDBus.ServiceBrowser();

        public event ServiceBrowseEventHandler ServiceAdded;

        public ServiceBrowser()
        {
            // The callers cast the event argument to this provider's ServiceBrowseEventArgs.
            browser.ServiceAdded += (o, args) => ServiceAdded?.Invoke(this, new ServiceBrowseEventArgs(args.Service));
        }

        public void Browse(uint interfaceIndex, AddressProtocol addressProtocol, string regtype, string domain)
        {
            // Connects to D-Bus and Avahi once; the Avahi browser needs it before its first browse.
            new Mono.Zeroconf.Providers.AvahiDBus.ZeroconfProvider().Initialize();
            browser.Browse(interfaceIndex, addressProtocol, regtype, domain);
        }

        public void Stop()
        {
            browser.Dispose();
        }
    }
}
