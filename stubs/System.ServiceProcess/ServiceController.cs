// Stand-in for System.ServiceProcess.ServiceController, Windows' Service Control Manager, which is
// not here. Its services are the ones Windows registers under
// HKLM\SYSTEM\CurrentControlSet\Services: a service runs when its key's Start value is 2
// (automatic start).
using System;
using System.Linq;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController : System.ComponentModel.Component
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + @"\" + ServiceName))
                    return Convert.ToString(key?.GetValue("Start")) == "2" ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public static ServiceController[] GetServices()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey))
                return (key?.GetSubKeyNames() ?? new string[0]).Select(name => new ServiceController(name)).ToArray();
        }
    }
}
