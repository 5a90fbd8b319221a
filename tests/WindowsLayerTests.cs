/*
 * Exercises the Windows system proxy against Mono's registry. One test adds a TCP/IP port and a
 * printer on it, then checks that both are found. The other writes the USB device keys that
 * plugging in printers would, then scans for one vendor's devices.
 */
using System.Linq;
using com.Microsoft.Windows;
using Microsoft.Win32;
using WindowsServices;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using Xunit;

namespace WindowsSyranexInstaller.Tests
{
    // The registry is Mono's, under the MONO_REGISTRY_PATH each run gets afresh.
    public class WindowsLayerTests
    {
        [Fact]
        public void NetworkPrinterKeysAreWrittenAndFound()
        {
            ISystemProxy proxy = WindowsProxy.GetSystemProxy();
            // With no keys written yet, the printer is not found; the message callbacks discard
            // what they receive.
            Assert.False(proxy.FindExistingPrinter("TestModel", "127.0.0.2", msg => { }));

            Assert.True(proxy.AddTCPIPPrinterPort("TestModel_127.0.0.2_Port", "127.0.0.2", msg => { }));
            Assert.True(proxy.CreatePrinter("TestModel", "TestModel", "TestModel_127.0.0.2_Port", msg => { }));

            Assert.Contains(proxy.GetInstalledTCPPorts(), port => port.HostName == "127.0.0.2");
            Assert.True(proxy.FindExistingPrinter("TestModel", "127.0.0.2", msg => { }));
            // The same model on another host is not found, so the lookup depends on the port's
            // host and not just the model.
            Assert.False(proxy.FindExistingPrinter("TestModel", "127.0.0.3", msg => { }));
        }

        [Fact]
        public void ScanForDevicesSeesPluggedInPrinter()
        {
            // What plugging in two printers of vendor 0x04B8 writes: one with a serial, one without.
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_04B8&PID_0E28\5032304730383132").Close();
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_04B8&PID_0202\6&1A2B3C4D&0&1").Close();
            // A different vendor ID under the same product ID, which the scan must leave out.
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_1234&PID_0E28\99").Close();

            // Sorting by product ID keeps the assertions independent of the order in which the
            // scan returns devices.
            var devices = WindowsProxy.GetSystemProxy().ScanForDevices(0x04B8).OrderBy(d => d.ProductId).ToList();

            Assert.Equal(new[] { 0x0202, 0x0E28 }, devices.Select(d => d.ProductId));
            // The PID_0202 instance key name is not reported as a serial, while PID_0E28's key
            // name is returned as the serial.
            Assert.False(devices[0].HasSerialNumber);
            Assert.True(devices[1].HasSerialNumber);
            Assert.Equal("5032304730383132", devices[1].SerialNumber);
        }
    }
}
