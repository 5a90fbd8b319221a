// Stand-in for Mono.Zeroconf.Providers.Bonjour.BrowseService (the Bonjour provider of
// Mono.Zeroconf, served nowhere): a service that avahi-browse found, resolved from its output.
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace Mono.Zeroconf.Providers.Bonjour
{
    public class BrowseService : IResolvableService
    {
        private readonly List<IPAddress> addresses = new List<IPAddress>();
        private bool resolveAsked;

        public BrowseService(string name, string regtype, string replyDomain)
        {
            Name = name;
            RegType = regtype;
            ReplyDomain = replyDomain;
        }

        public string Name { get; }
        public string RegType { get; }
        public string ReplyDomain { get; }
        public ITxtRecord TxtRecord { get; set; }
        public string FullName => $"{Name}.{RegType}.{ReplyDomain}";
        public IPHostEntry HostEntry { get; private set; }
        public string HostTarget { get; private set; }
        public uint NetworkInterface => 0;
        public AddressProtocol AddressProtocol => AddressProtocol.Any;
        public short Port { get; private set; }

        public event ServiceResolvedEventHandler Resolved;

        /// <summary>Raises Resolved once an address is known: at once, or when avahi-browse reports one.</summary>
        public void Resolve()
        {
            lock (addresses)
                resolveAsked = addresses.Count == 0;
            if (!resolveAsked)
                Resolved?.Invoke(this, new ServiceResolvedEventArgs(this));
        }

        internal void AddAddress(string host, IPAddress address, short port)
        {
            bool raise;
            lock (addresses)
            {
                addresses.Add(address);
                HostTarget = host;
                Port = port;
                HostEntry = new IPHostEntry { HostName = host, AddressList = addresses.ToArray() };
                raise = resolveAsked;
                resolveAsked = false;
            }
            if (raise)
                Resolved?.Invoke(this, new ServiceResolvedEventArgs(this));
        }

        // avahi-browse writes a name's dots and backslashes as \. and \\, other bytes up to a space
        // as \DDD (decimal).
        internal static string Unescape(string name)
        {
            return Regex.Replace(name, @"\\(\d{3}|.)", m => m.Value.Length == 4 ? ((char)int.Parse(m.Groups[1].Value)).ToString() : m.Groups[1].Value);
        }
    }
}
