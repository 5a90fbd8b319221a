/*
 * Runs the installer end to end through WizardDriver.Start. Its argument string carries registry
 * keys and installer switches, and after "--" a script of wizard steps, clicks, inputs and context
 * probes. Each test then checks the exit code, the echoed Output and the Burn log. Ordering checks
 * compare positions in the Burn log through IndexIn, for example that the elevated driver process
 * ran before Burn planned its two packages. Tests that touch shared machine state, such as the
 * analytics client id file or an avahi-publish process, restore or end it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using WindowsServices;
using Xunit;
using static WindowsSyranexInstaller.Tests.WizardDriver;

namespace WindowsSyranexInstaller.Tests
{
    /// <summary>
    /// The jobs of the installer, each started as its users start it (through the Burn stand-in).
    /// </summary>
    public class InstallerJobsTests
    {
        // SX-410 of the shipped config: VID 4660 (0x1234), PID 4097 (0x1001).
        const string Usb = @"key:SYSTEM\CurrentControlSet\Enum\USB\VID_1234&PID_1001\20240117";
        /// <summary>
        /// A print queue key for SX-410; with it present, the silent /usb install reports the
        /// printer detected and the USB wizard path reaches RegisterPrinter.
        /// </summary>
        const string Printer = @"key:SYSTEM\CurrentControlSet\Control\Print\Printers\SX-410";
        /// <summary>
        /// The prefix of the uninstall registry entries; OlderPrintUtilityInstalled appends subkey
        /// names to it.
        /// </summary>
        const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// This script walks from Start to PrintUtilityInfo, declining consent with No and choosing
        /// SX-410; tests append their own steps to it.
        /// </summary>
        const string ToPrintUtilityInfo = "step:Start click:Next step:BeginInfo click:Next step:CaptureData set:True click:No " +
            "step:DriverSelection set:SX-410 click:Next step:PrintUtilityInfo";
        /// <summary>
        /// Continues past Installation to ConnectPrinter, the starting point of the connection
        /// tests.
        /// </summary>
        const string ToConnectPrinter = ToPrintUtilityInfo + " click:Next step:Installation click:Next step:ConnectPrinter";

        /// <summary>
        /// Asserting here instead of returning -1 matters: a -1 would make a "&lt;" ordering check
        /// pass for text that never appeared.
        /// </summary>
        static int IndexIn(string text, string part)
        {
            int index = text.IndexOf(part, StringComparison.Ordinal);
            Assert.True(index >= 0, "missing: " + part);
            return index;
        }

        [Fact]
        public void InteractiveInstall_InstallsTheSelectedDriverThenThePackages()
        {
            // SX-420 is chosen rather than the SX-410 the other scripts pick, so the -driver
            // argument in the log shows that the selection reached the elevated process.
            var run = Start("-- step:Start click:Next step:BeginInfo click:Next step:CaptureData set:True click:No step:DriverSelection " +
                "set:SX-420 click:Next step:PrintUtilityInfo click:Next step:Installation click:Next step:ConnectPrinter click:Skip " +
                "step:InstallationComplete click:Finish");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("step InstallationComplete", run.Output);
            string log = run.BurnLog;
            Assert.True(IndexIn(log, "[-install \"-driver=SX-420\"]") < IndexIn(log, "Plan begin, 2 packages, action: Install"));
            // The elevated process's own log is merged into the installer log.
            Assert.True(IndexIn(log, "[Client] Started with: -install -driver=SX-420") < IndexIn(log, "Apply complete, result: 0x0"));
        }

        [Fact]
        public void LanguageChoice_ChangesTheCultureAndRefreshesTheStep()
        {
            // Before consent the statistic goes to the local analytics log of the printer model.
            string log = Path.Combine(AnalyticsProxy.GetNextGenProgramDataPath(), "SX-410", "InstallLog.txt");
            // This counts the German LanguageUsed lines already in the shared log, so the final
            // check holds whatever earlier runs left behind.
            Func<int> logged = () => File.Exists(log) ? File.ReadAllLines(log).Count(line => line.Contains("LanguageUsed\tValue:\tDeutsch")) : 0;
            int before = logged();

            // Dansk is chosen first and Deutsch second; text:Next reads the Next button's caption
            // on the refreshed step.
            var run = Start("-- step:Start set:Dansk step:Start set:Deutsch step:Start culture text:Next exit");

            Assert.Contains("culture de de", run.Output);
            // The refreshed step is shown in German, from the satellite assembly.
            Assert.Contains("Next text LOS GEHT'S", run.Output);
            // Each choice is logged once: a refreshed step does not leave its old self listening.
            Assert.Equal(before + 1, logged());
        }

        [Fact]
        public void AnalyticsConsentYes_WritesAcceptedForTheClientId()
        {
            string guidFile = Path.Combine(AnalyticsProxy.GetNextGenProgramDataPath(), AnalyticsProxy.GuidFileName);
            string saved = File.Exists(guidFile) ? File.ReadAllText(guidFile) : null;
            try
            {
                // Unlike the shared scripts, this one clicks Yes on CaptureData, which records
                // consent.
                var run = Start("-- step:Start click:Next step:BeginInfo click:Next step:CaptureData set:True click:Yes step:DriverSelection exit");

                Assert.Contains("step DriverSelection", run.Output);
                string[] lines = File.ReadAllLines(guidFile);
                // The first line is the client id, which must parse as a Guid; the second is the
                // consent status.
                Assert.True(Guid.TryParse(lines[0], out _));
                Assert.Equal("Accepted", lines[1]);
                // The events logged before consent were replayed to the analytics service and the
                // local log removed; offline the posts fail quietly.
                Assert.False(File.Exists(Path.Combine(AnalyticsProxy.GetNextGenProgramDataPath(), "SX-410", "InstallLog.txt")));
            }
            finally
            {
                if (saved == null) File.Delete(guidFile); else File.WriteAllText(guidFile, saved);
            }
        }

        [Fact]
        public void UsbConnection_FindsThePluggedPrinterAndItsSerialNumber()
        {
            // The last segment of the USB key, 20240117, is what comes back as the SerialNumber
            // context.
            var run = Start($"-- {ToConnectPrinter} {Usb} {Printer} click:USB step:ConnectUSB click:Next step:RegisterPrinter " +
                "context:DriverExists context:SerialNumber exit");

            Assert.Contains("step RegisterPrinter", run.Output);
            Assert.Contains("context DriverExists=True", run.Output);
            Assert.Contains("context SerialNumber=20240117", run.Output);
        }

        [Fact]
        public void NetworkConnectionByIp_CreatesThePortAndPrinter()
        {
            // No Bonjour service is registered, so NetworkConnectionsStep goes on to EnterIP.
            var run = Start($"-- {ToConnectPrinter} click:Network step:EnterIP set:127.0.0.300 enabled:Next set:127.0.0.1 click:Next " +
                @"step:ConnectNetwork context:NetworkPortOpened haskey:SYSTEM\CurrentControlSet\Control\Print\Printers\SX-410 exit");

            Assert.Contains("Next enabled False", run.Output);
            Assert.Contains("context NetworkPortOpened=True", run.Output);
            Assert.Contains(@"Printers\SX-410 True", run.Output);
            // The port name joins the printer name and the address with underscores and ends in
            // _Port.
            Assert.Contains("SX-410_127.0.0.1_Port", run.BurnLog);
        }

        [Fact]
        public void NetworkConnectionByBonjour_ConnectsThePublishedPrinter()
        {
            // avahi-publish plays a printer on the network; the serial number is the end of its name.
            string serial = new Random().Next(10000000, 99999999).ToString();
            // An eight-digit random serial keeps the published name unique, so a printer left over
            // from another run cannot be the one selected.
            using (var printer = System.Diagnostics.Process.Start("avahi-publish", $"-s SX-410-{serial} _pdl-datastream._tcp 9100"))
            {
                try
                {
                    var run = Start($"\"key:SYSTEM\\CurrentControlSet\\Services\\Bonjour Service|Start=2\" -- {ToConnectPrinter} click:Network " +
                        $"step:NetworkConnections set:SX-410-{serial} click:Next step:ConnectNetwork context:NetworkPortOpened context:SerialNumber context:SelectedDeviceIP exit");

                    Assert.Contains("context NetworkPortOpened=True", run.Output);
                    Assert.Contains($"context SerialNumber={serial}", run.Output);
                    // The address avahi resolves is not known in advance, so it is read back from
                    // the context line to build the expected port name.
                    string address = run.Output.Split('\n').Single(line => line.StartsWith("context SelectedDeviceIP=")).Split('=')[1].Trim();
                    Assert.Contains($"SX-410-{serial}_{address}_Port", run.BurnLog);
                }
                finally
                {
                    // Disposing the Process object does not end avahi-publish, so it is killed
                    // here even when an assertion fails, and the service stops being advertised.
                    printer.Kill();
                }
            }
        }

        // A copy of the installer's folder in which the elevated driver process is missing.
        static string WithoutDriverProcess()
        {
            // Each call makes a new GUID-named folder under temp.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string outFolder = Path.GetDirectoryName(typeof(InstallerJobsTests).Assembly.Location);
            foreach (string file in Directory.GetFiles(outFolder, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith("DriverInstallElevatedProcess.exe")))
            {
                // Substring drops the output folder and its separator, keeping each file's
                // relative path so subfolders are recreated.
                string copy = Path.Combine(folder, file.Substring(outFolder.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return folder;
        }

        [Fact]
        public void DriverProcessThatCannotStart_ShowsDriverFailed()
        {
            // With no elevated process to start, Next on PrintUtilityInfo leads to DriverFailed
            // instead of Installation.
            var run = Start($"-- {ToPrintUtilityInfo} click:Next step:DriverFailed click:Close", WithoutDriverProcess());

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("step DriverFailed", run.Output);
            // After the driver failure, Burn never plans any packages.
            Assert.DoesNotContain("Plan begin", run.BurnLog);
        }

        [Fact]
        public void ConnectionWarning_OffersRetryTwiceThenDriverFailed()
        {
            // Three Retries each return to ConnectPrinter; reaching ConnectionWarning a fourth
            // time leads to DriverFailed without a click.
            var run = Start($"-- {ToConnectPrinter} goto:ConnectionWarning click:Retry step:ConnectPrinter goto:ConnectionWarning " +
                "click:Retry step:ConnectPrinter goto:ConnectionWarning click:Retry step:ConnectPrinter goto:ConnectionWarning step:DriverFailed exit");

            Assert.Contains("step DriverFailed", run.Output);
        }

        [Fact]
        public void CablePluggedInTooEarly_ShowsCableDetected()
        {
            // With the USB key present from the start, the step after BeginInfo is CableDetected
            // instead of CaptureData.
            var run = Start($"{Usb} -- step:Start click:Next step:BeginInfo click:Next step:CableDetected exit");

            Assert.Contains("step CableDetected", run.Output);
        }

        [Fact]
        public void InteractiveUninstall_RemovesTheDriverThenThePackages()
        {
            var run = Start("/uninstall -- step:StartUninstall click:Uninstall step:Uninstall click:Finish step:UninstallationComplete click:Finish");

            Assert.Equal(0, run.ExitCode);
            string log = run.BurnLog;
            // The interactive uninstall passes driver "all" to the elevated process before Burn
            // plans the uninstall.
            Assert.True(IndexIn(log, "[-uninstall \"-driver=all\"]") < IndexIn(log, "Plan begin, 2 packages, action: Uninstall"));
            IndexIn(log, "Apply complete, result: 0x0");
        }

        [Fact]
        public void SilentInstall_InstallsTheNamedDriverThenThePackages()
        {
            // The driver name contains a space, so the switch is quoted; the elevated process's
            // merged log shows it arrived whole as "SX 420".
            var run = Start("/quiet \"/driver=SX 420\"");

            Assert.Equal(0, run.ExitCode);
            string log = run.BurnLog;
            Assert.True(IndexIn(log, "[Client] Driver installed: SX 420") < IndexIn(log, "Plan begin, 2 packages, action: Install"));
            IndexIn(log, "Apply complete, result: 0x0");
        }

        [Fact]
        public void SilentNetworkInstall_CreatesThePortBeforeThePackages()
        {
            var run = Start("/quiet /ip 127.0.0.1");

            Assert.Equal(0, run.ExitCode);
            string log = run.BurnLog;
            // The installer creates the TCP/IP port itself, before Burn plans its packages.
            Assert.True(IndexIn(log, "Successfully created TCP/IP port 'SX-410_127.0.0.1_Port'") < IndexIn(log, "Plan begin, 2 packages, action: Install"));
        }

        [Fact]
        public void SilentUsbInstall_RefusesAPrinterPluggedInBeforehand()
        {
            // With the USB key present before the install starts, /usb refuses, and neither the
            // elevated process nor Burn's planning runs.
            var run = Start($"{Usb} /usb");

            Assert.Contains("The USB cable is already connected", run.Output);
            Assert.DoesNotContain("-install", run.BurnLog);
            Assert.DoesNotContain("Plan begin", run.BurnLog);
        }

        [Fact]
        public void SilentUsbInstall_WaitsForThePrinterThenInstallsThePackages()
        {
            // Only the print queue key exists, with no USB key, so the waiting install finds the
            // printer and goes on.
            var run = Start($"{Printer} /usb");

            Assert.Contains("Printer detected. Continuing installation...", run.Output);
            string log = run.BurnLog;
            Assert.True(IndexIn(log, "[-install \"-driver=all\"]") < IndexIn(log, "Plan begin, 2 packages, action: Install"));
        }

        [Fact]
        public void SilentUninstall_RemovesTheDriverThenThePackages()
        {
            var run = Start("/uninstall /quiet");

            Assert.Equal(0, run.ExitCode);
            string log = run.BurnLog;
            Assert.True(IndexIn(log, "[-uninstall \"-driver=all\"]") < IndexIn(log, "Plan begin, 2 packages, action: Uninstall"));
        }

        [Fact]
        public void EmbeddedUninstall_UninstallsThePackagesWithoutUi()
        {
            // /embedded removes the packages only: there is no elevated -uninstall call and no UI
            // loop.
            var run = Start("/embedded /uninstall");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Plan begin, 2 packages, action: Uninstall", run.BurnLog);
            Assert.DoesNotContain("-uninstall", run.BurnLog);
            Assert.DoesNotContain("Calling Application.Run", run.BurnLog);
        }

        [Fact]
        public void SupportReport_NamesTheZipItMade()
        {
            var run = Start("/support");

            Assert.Equal(0, run.ExitCode);
            // The zip path is on the line after "Support report created:"; SkipWhile stops at that
            // line and ElementAt(1) takes the next one.
            string zip = run.Output.Split('\n').SkipWhile(line => !line.StartsWith("Support report created:")).ElementAt(1).Trim();
            Assert.StartsWith(Path.Combine(run.TempFolder, "SyranexDriverDiagnostics", "Syranex_Support_"), zip);
            Assert.True(File.Exists(zip));
        }

        [Fact]
        public void SupportReport_ReportsAnErrorWhenNoneWasMade()
        {
            // Without the elevated process no zip is made; the error is printed, yet the exit code
            // is still 0.
            var run = Start("/diagnostic", WithoutDriverProcess());

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Error: The support report could not be created.", run.Output);
        }

        [Fact]
        public void OlderPrintUtilityInstalled_UpdatesAfterTheDriver()
        {
            string registered = $"\"key:{Uninstall}BPU|DisplayName=Syranex Print Utility|DisplayVersion=2.2.0.0\" " +
                $"\"key:{Uninstall}BCS|DisplayName=Syranex Communication Service|DisplayVersion=1.1.0.0\" " +
                $"key:{Uninstall}Bundle|BundleUpgradeCode[]={{5B0F4E7A-3C1D-4B8E-9A62-7D2C9E1F4A30}}|BundleVersion=0.9.0.0";
            var run = Start($"{registered} -- {ToConnectPrinter} exit");

            string log = run.BurnLog;
            // The driver install is logged before MSI Update is called.
            Assert.True(IndexIn(log, "[-install \"-driver=SX-410\"]") < IndexIn(log, "Calling MSI Update..."));
            IndexIn(log, "Plan begin, 2 packages, action: Install");
        }

        [Fact]
        public void InstallOptions_SetTheEngineVariablesWithTheLaterOptionWinning()
        {
            // /BIT resets the folder to that bitness's default, so the /DIR given before it is lost.
            var run = Start("/DIR:/opt/first /BIT:x86 -- step:Start variable:IS64BIT variable:INSTALLDIR exit");

            Assert.Contains("variable IS64BIT=false", run.Output);
            // Path.Combine gives the platform's separator, so the check matches the default folder
            // on any OS.
            Assert.Contains(Path.Combine("Syranex Corp", "Syranex Driver Installer"), run.Output);
            Assert.DoesNotContain("/opt/first", run.Output);
        }
    }
}
