// Stand-in for Mono.Zeroconf.Providers.Bonjour.ServiceBrowseEventArgs (the Bonjour provider of
// Mono.Zeroconf, served nowhere): carries a service that avahi-browse found.
namespace Mono.Zeroconf.Providers.Bonjour
{
    public class ServiceBrowseEventArgs : Mono.Zeroconf.ServiceBrowseEventArgs
    {
        public ServiceBrowseEventArgs(IResolvableService service) : base(service)
        {
        }
    }
}
