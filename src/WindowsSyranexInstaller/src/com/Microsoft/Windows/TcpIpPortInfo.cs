namespace com.Microsoft.Windows
{
    /// <summary>
    /// A Standard TCP/IP printer port and the host it prints to.
    /// </summary>
    public class TcpIpPortInfo
    {
        public string Name { get; }
        public string HostName { get; }

        public TcpIpPortInfo(string name, string hostName)
        {
            Name = name;
            HostName = hostName;
        }
    }
}
