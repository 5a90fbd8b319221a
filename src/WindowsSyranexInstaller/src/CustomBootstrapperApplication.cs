/*
 * Implements the custom bootstrapper application. Its Run method first relaunches itself elevated
 * if needed, then detects which components are already installed, reads the installer
 * configuration and parses command-line switches. It then takes one of four paths: embedded
 * uninstall, support report only, silent install or uninstall through an ElevatedProcessHelper, or
 * the step-based GUI. The static Installer, Config, Analytics, Manager and
 * BootstrapperApplicationModel fields are shared process-wide and filled in a fixed order during
 * Run. The installation type decided in Run is used later by OnDriverInstallFinished to pick the
 * MSI action once the StepManager reports that driver work is done.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using WindowsServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.InstallerConfigXml;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.Analytics;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;
using System.Windows;
using InterProcessCommunication;
using com.Microsoft.Windows;
using com.SyriNia.Installer;
using LogLevels = WindowsSyranexInstaller.src.com.SyriNia.Logging.LogLevel;

namespace WindowsSyranexInstaller.src
{
    /// <summary>
    /// The bootstrapper engine calls Run on its own thread. The rest of the class decides and
    /// dispatches work from there.
    /// </summary>
    public class CustomBootstrapperApplication: BootstrapperApplication
    {
        /// <summary>
        /// Created when the type initializes, so it exists before Run starts. Run later hooks its
        /// FormClosing event and gives it the logger and config.
        /// </summary>
        public static InstallerMain Installer = new InstallerMain();

        /// <summary>
        /// Filled by ReadConfigFile in Run. GetDriverConfigStringValue, the USB helper and the
        /// network helper all read this one instance.
        /// </summary>
        public static InstallerConfig Config = new InstallerConfig();

        public static InstallerAnalytics Analytics = new InstallerAnalytics();

        /// <summary>
        /// Used only when running without the engine (TestRun), as the FileLogger target.
        /// </summary>
        private const string logFilename = "SyranexDriverInstallerLog.txt";

        /// <summary>
        /// Built in Run after the config is loaded. Its DriverInstallFinished event is what
        /// triggers the MSI action in the GUI path.
        /// </summary>
        public static StepManager Manager;
        /// <summary>
        /// Assigned in Run before any code that reads its package versions, bundle version or
        /// upgrade code. Anything reading it earlier sees null.
        /// </summary>
        public static BootstrapperApplicationModel BootstrapperApplicationModel;

        /// <summary>
        /// Set as the very first step of Run, so the elevation failure handler below can already
        /// log.
        /// </summary>
        public static ILogger logger;
        public static ISystemProxy proxy = WindowsProxy.GetSystemProxy();

        /// <summary>
        /// Set only by TestRun. It switches the logger from WixLogger to FileLogger.
        /// </summary>
        private bool isRunningWithoutWix = false;
        /// <summary>
        /// Marked volatile because worker callbacks set it while Run busy-waits on it with
        /// Thread.Sleep. Volatile makes each loop iteration see the write.
        /// </summary>
        private volatile bool applyFinished = false;
        /// <summary>
        /// Set by the progress callback and cleared by the silent-install wait loop after it
        /// acknowledges the update. Volatile for the same cross-thread reason.
        /// </summary>
        private volatile bool receivedProgressUpdate = false;

        /// <summary>
        /// The Installed flags are derived as "version is not null". Later version string checks
        /// rely on the flag being true before they call ToString on the version.
        /// </summary>
        private bool syranexPrintUtilityInstalled;
        private Version syranexPrintUtilityVersionInstalled;

        private bool syranexCommunicationServiceInstalled;
        private Version syranexCommunicationServiceVersionInstalled;

        private bool j7300DriverInstalled;
        private Version j7300VersionInstalled;

        /// <summary>
        /// Kept per component so OnDriverInstallFinished can still ask whether BPU work is pending
        /// after installationType has merged both results.
        /// </summary>
        private InstallationType bpuInstallationType;
        private InstallationType bcsInstallationType;
        /// <summary>
        /// Holds the final merged decision. For launch actions other than Install and Uninstall it
        /// keeps the enum's zero value.
        /// </summary>
        private InstallationType installationType;

        /// <summary>
        /// Set only by OpenConsole. CloseConsole does nothing while it is false.
        /// </summary>
        private bool hasConsole; // To know if we can call Console.WriteLine()

        // These console methods must be imported so that Console.Write() can be used
        [DllImport("kernel32.dll", EntryPoint = "AllocConsole", SetLastError = true)]
        static extern bool AllocConsole();

        /// <summary>
        /// Paired with AllocConsole. Every console opened below is released with this call before
        /// the method returns.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FreeConsole", SetLastError = true)]
        static extern bool FreeConsole();


        /// <summary>
        /// Captured from the thread that runs Run. ShutdownDispatcher calls InvokeShutdown on it
        /// when the installer form closes.
        /// </summary>
        public static Dispatcher Dispatcher { get; set; }

        public bool IsRunningWithoutWiX
        {
            get 
            {
                return this.isRunningWithoutWix;
            }
        }

        /// <summary>
        /// The order of steps matters. The logger comes first, then elevation, then detection, then
        /// the config, then the installation type, then argument parsing, and finally exactly one
        /// of the four exit paths, each of which ends by calling Engine.Quit.
        /// </summary>
        protected override void Run()
        {
            // Setup Logger
            if (this.IsRunningWithoutWiX)
            {
                // TestRun path: the engine's log is not used, so logging goes to a local file.
                logger = new FileLogger(CustomBootstrapperApplication.logFilename);
            }
            else
            {
                logger = new WixLogger(this);
            }

            // Check for admin privileges
            if (!proxy.IsAdministrator())
            {
                // Relaunches the same bundle with the runas verb. The bundle's original source is
                // preferred over the current module path because the running module can be a
                // cached or extracted copy.
                try
                {
                    // Relaunch as administrator
                    var startInfo = new System.Diagnostics.ProcessStartInfo(this.Engine.StringVariables.Contains("WixBundleOriginalSource") ?
                        this.Engine.StringVariables["WixBundleOriginalSource"] :
                        System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName)
                    {
                        UseShellExecute = true,
                        Verb = "runas" // This triggers the UAC prompt
                    };

                    // Pass along any command line arguments
                    var commandLineArgs = this.Command.GetCommandLineArgs();
                    // Arguments containing a space are wrapped in quotes with inner quotes
                    // backslash-escaped, so the new process receives them as single arguments. For
                    // example, C:\My Logs\a.txt becomes "C:\My Logs\a.txt", while /quiet passes
                    // through unchanged.
                    if (commandLineArgs != null && commandLineArgs.Length > 0)
                    {
                        startInfo.Arguments = string.Join(" ", commandLineArgs.Select(a =>
                            a.Contains(' ') ? $"\"{a.Replace("\"", "\\\"")}\"" : a));
                    }

                    // With UseShellExecute and runas, Process.Start raises the UAC prompt.
                    // Declining it throws, which leads to the catch block below.
                    System.Diagnostics.Process.Start(startInfo);
                    // The unelevated instance exits with 0 because the elevated copy now owns the
                    // installation.
                    this.Engine.Quit(0); // Exit this instance
                }
                catch (Exception ex)
                {
                    logger?.Log(LogLevels.Warning, "Failed to relaunch elevated. Error: " + ex.Message);
                    // A message box is shown because elevation failed and nothing else can run
                    // without admin rights.
                    MessageBox.Show(
                        "Administrative privileges are required to install this driver. The installation has been canceled.",
                        "Syranex Driver Installer",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                    this.Engine.Quit(1); // Exit with error code
                }
                // Without this return, detection and installation would continue unelevated after
                // Quit was requested.
                return; // Important: Stop execution here if not elevated
            }

            // Set the dispatcher
            Dispatcher = Dispatcher.CurrentDispatcher;
            // Starts the engine's package detection. Detection results arrive through the engine's
            // callbacks, not through this call.
            this.Engine.Detect();


            //////////////////////////////////////
            // CHECK IF BPU / BCS ALREADY INSTALLED
            //////////////////////////////////////
            EnvironmentManager environmentManager = new EnvironmentManager(new FileLogger("EnvironmentManager.log"));
            // A null version means the component is not installed. Each Installed flag below is
            // derived from that alone.
            syranexPrintUtilityVersionInstalled = environmentManager.GetInstalledSyranexPrintUtilityVersion();
            syranexPrintUtilityInstalled = syranexPrintUtilityVersionInstalled != null;

            syranexCommunicationServiceVersionInstalled = environmentManager.GetInstalledSyranexCommunicationServiceVersion();
            syranexCommunicationServiceInstalled = syranexCommunicationServiceVersionInstalled != null;

            // These variables contain key bundle information.
            //     SyranexPrintUtility package version
            //     SyranexCommunicationService package version
            //     Bundle version
            //     Bundle upgrade code
            BootstrapperApplicationModel = new BootstrapperApplicationModel(new CustomBootstrapperApplicationProxy(this), environmentManager,
                this.Command.GetCommandLineArgs());

            // The bundle lookup uses the upgrade code read by the model, so the model must be
            // constructed before this line.
            Version installedBundleVersion = environmentManager.GetInstalledDriverBundleVersion(CustomBootstrapperApplication.BootstrapperApplicationModel.BundleUpgradeCode);
            bool bundleHasBeenInstalled = installedBundleVersion != null;

            j7300VersionInstalled = environmentManager.GetInstalledJ7300DriverVersion();
            j7300DriverInstalled = j7300VersionInstalled != null;


            /////////////////////////
            // HANDLE INSTALLER LOGS
            /////////////////////////
            Installer.FormClosing += OnInstallerFormClosing;
            // The form logs through the same logger chosen at the top of Run.
            Installer.mLogger = logger;

            logger.Log(LogLevels.None, "****************************************************************");
            logger.Log(LogLevels.None, "****      Starting Syranex Windows Driver Installer log...    ****");
            logger.Log(LogLevels.None, "****************************************************************");
            logger.Log(LogLevels.None, "Executable Path: " + proxy.GetExecutablePath());
            logger.Log(LogLevels.None, "BPU Installed: " + syranexPrintUtilityInstalled.ToString());
            logger.Log(LogLevels.None, "BPU Packge Version: " + BootstrapperApplicationModel.BpuPackageVersion);
            logger.Log(LogLevels.None, "BCS Installed: " + syranexCommunicationServiceInstalled.ToString());
            logger.Log(LogLevels.None, "BCS Packge Version: " + BootstrapperApplicationModel.BcsPackageVersion);
            logger.Log(LogLevels.None, "J7300 Driver Installed: " + j7300DriverInstalled.ToString());
            logger.Log(LogLevels.None, "Driver Bundle Installed: " + bundleHasBeenInstalled.ToString());
            logger.Log(LogLevels.None, "Bundle Version: " + BootstrapperApplicationModel.BundleVersion);
            logger.Log(LogLevels.None, "Command.Action: " + this.Command.Action.ToString());
            logger.Log(LogLevels.None, "Command.Display: " + this.Command.Display.ToString());

            logger.Log(LogLevels.None, "Loading Config Information");
            // The config is read from a printerInformation folder next to the executable.
            // StepManager is later given the same path.
            string configFilepath = string.Format(@"{0}\printerInformation\installerConfig.xml", proxy.GetExecutablePath());
            // Lists the embedded resource names in the log, to help diagnose missing resources.
            foreach (var v in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                logger.Log(LogLevels.None, string.Format("[{0}]", v));
            }

            // On failure the Installer form's ConfigData stays unset, but Run still continues with
            // the unread Config.
            if (Config.ReadConfigFile(configFilepath, logger))
            {
                CustomBootstrapperApplication.Installer.ConfigData = CustomBootstrapperApplication.Config;
                logger.Log(LogLevels.None, string.Format("Success reading [{0}]!", configFilepath));
            }
            else
            {
                logger.Log(LogLevels.None, string.Format("Error reading [{0}]!", configFilepath));
            }

            ////////////////////////////////////////////////////////////////////////////////////////////////////////////
            // Determine if we are using the UI in Windows APF. Embedded UI for /uninstall, and full UI for install.
            ////////////////////////////////////////////////////////////////////////////////////////////////////////////
            var args = System.Environment.GetCommandLineArgs();

            // Check if /uninstall is in the command-line args (from Windows Settings GUI call to this EXE)
            LaunchAction effectiveAction = args.Any(a =>
                    a.Equals("/uninstall", StringComparison.OrdinalIgnoreCase) ||
                    a.Equals("/x", StringComparison.OrdinalIgnoreCase)
                    )
                    ? LaunchAction.Uninstall
                    : this.Command.Action; // Fallback to original action

            // Check if /quiet or /q is in the command-line args.
            var silent = this.Command.Display == Display.None || args.Any(a =>
                   a.Equals("/q", StringComparison.OrdinalIgnoreCase) ||
                   a.Equals("/quiet", StringComparison.OrdinalIgnoreCase)
                       );


            // effectiveAction and silent come from the raw process arguments, which is how a
            // /uninstall or /x from Windows Settings is honoured even when the engine's own
            // Command.Action differs.
            logger.Log(LogLevels.None, "effectiveAction: " + effectiveAction);
            logger.Log(LogLevels.None, "effectiveSilent: " + silent);



            ////////////////////////////////////////////////////////////////////////////////////////////////////////////
            // DETERMINE INSTALLATION TYPE
            ////////////////////////////////////////////////////////////////////////////////////////////////////////////
            if (effectiveAction == LaunchAction.Install)
            {
                // DETERMINE IF WE'RE NOT NEEDED, UPGRADING, OR INSTALLING FOR BPU
                bpuInstallationType = InstallationType.Install;
                // BPU starts as Install and is downgraded only when both a package version is
                // known and an installed version was found.
                if (BootstrapperApplicationModel.BpuPackageVersion != null && syranexPrintUtilityInstalled)
                {
                    // syranexPrintUtilityInstalled guarantees the installed version is not null
                    // here, so ToString is safe to call.
                    logger.Log(LogLevels.None, "Detected BPU already installed. Installed BPU version: " + syranexPrintUtilityVersionInstalled.ToString());

                    // v1.1.0.7 (RC6) needs to be uninstalled without a restart. The other two (1.2 versions) should be EXE only upgrade.
                    if (BpuRc6Installed() || Bpu1_2NeedsReinstall())
                    {
                        // Check the cache directory for the previous bundle or substitutes
                        string previousInstanceExe = string.Empty;
                        // If both checks match, BpuRc6Installed is tested first and wins,
                        // selecting the first cached path.
                        if (BpuRc6Installed())
                        {
                            logger.Log(LogLevels.None, "Detected BPU RC6 Installed. Launching separate uninstall process.");
                            // The path built here must match the file that BpuRc6Installed checked
                            // for existence.
                            previousInstanceExe = Path.Combine(@"C:\ProgramData\Package Cache" + 
                                @"\{6c57ff0c-c7d8-4a9b-bff5-d8a67a505a17}", "J7300 Driver Installer.exe");
                        }
                        else if (Bpu1_2NeedsReinstall())
                        {
                            logger.Log(LogLevels.None, "Detected J7300 1.2 and BPU 1.2 installed. Launching separate uninstall process.");
                            // The path built here must match the cached MSI that
                            // Bpu1_2NeedsReinstall checked for existence.
                            previousInstanceExe = Path.Combine(@"C:\ProgramData\Package Cache" +
                                @"\{2FB9C6D6-AAA0-45B2-B2F0-56ABFCEA5180}v2.2.0.503", "SyranexPrintUtility.msi");
                        }

                        // Running BPU processes are ended first, so the separate uninstaller does
                        // not find the old BPU in use.
                        BootstrapperApplicationModel.CatchAndTerminateBPUInstances();

                        Process proc = new Process();
                        proc.StartInfo.UseShellExecute = true;
                        proc.StartInfo.WorkingDirectory = proxy.GetExecutablePath();
                        // PreviousVersionUninstaller.exe must ship next to this executable. It
                        // receives two quoted arguments: the old package's cached file and the
                        // full path this bundle was launched from.
                        proc.StartInfo.FileName = Path.Combine(proxy.GetExecutablePath(), "PreviousVersionUninstaller.exe");
                        proc.StartInfo.Arguments = string.Format(@"""{0}"" ""{1}""", previousInstanceExe,
                            Path.Combine(BootstrapperApplicationModel.OriginalLaunchDir, BootstrapperApplicationModel.OriginalLaunchFilename));
                        // runas keeps the helper elevated, and the Hidden window style means the
                        // user sees no extra window.
                        proc.StartInfo.Verb = "runas";
                        proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        proc.Start();

                        // Terminate this instance
                        Engine.Quit(0);
                        // Quit alone only asks the engine to stop, so Kill ends the process
                        // immediately and nothing after this point runs for this instance.
                        Process.GetCurrentProcess().Kill();
                        
                    }
                    else if (syranexPrintUtilityVersionInstalled == BootstrapperApplicationModel.BpuPackageVersion)
                    {
                        // Same installed and package version, so BPU needs no work.
                        bpuInstallationType = InstallationType.NotNeeded;
                    }
                    else if (syranexPrintUtilityVersionInstalled < BootstrapperApplicationModel.BpuPackageVersion)
                    {
                        // The installed version is older, so BPU is upgraded.
                        bpuInstallationType = InstallationType.Update;
                    }
                    // Downgrading to a previously installed BPU version is not currently supported (because BPU v1.0.1+ does not have uninstall capability)
                    else if (syranexPrintUtilityVersionInstalled > BootstrapperApplicationModel.BpuPackageVersion)
                    {
                        // The installed version is newer. A downgrade is not attempted and BPU is
                        // left as it is.
                        bpuInstallationType = InstallationType.NotNeeded;
                    }
                }

                // DETERMINE IF WE'RE NOT NEEDED, UPGRADING, OR INSTALLING FOR BCS
                bcsInstallationType = InstallationType.Install;
                // BCS uses the same decision rules as BPU, minus the previous-version handling.
                if (BootstrapperApplicationModel.BcsPackageVersion != null && syranexCommunicationServiceInstalled)
                {
                    if (syranexCommunicationServiceVersionInstalled == BootstrapperApplicationModel.BcsPackageVersion)
                    {
                        bcsInstallationType = InstallationType.NotNeeded;
                    }
                    else if (syranexCommunicationServiceVersionInstalled < BootstrapperApplicationModel.BcsPackageVersion)
                    {
                        bcsInstallationType = InstallationType.Update;
                    }
                    // Downgrading to a previously installed BCS version is not currently supported (because BCS v1.0.1+ does not have uninstall capability)
                    else if (syranexCommunicationServiceVersionInstalled > BootstrapperApplicationModel.BcsPackageVersion)
                    {
                        bcsInstallationType = InstallationType.NotNeeded;
                    }
                }

                // Use the more intense installationType (BPU or BCS), which has the lower index
                installationType = (InstallationType)Math.Min((int)bpuInstallationType, (int)bcsInstallationType);

                // installationType now holds the smaller underlying value of the two component
                // types, so the result depends on the declared order of InstallationType. The
                // bundle check below can lower it further.
                if (BootstrapperApplicationModel.BpuPackageVersion != null || BootstrapperApplicationModel.BcsPackageVersion != null)
                {
                    // The bundle adjustment applies only when at least one package version is
                    // known. If both are null, the merged component result stands as it is.
                    if (bundleHasBeenInstalled)
                    {
                        logger.Log(LogLevels.None, "This driver bundle has already been installed once before.");
                        // Upgrade path can be activated through custom button or repair mode.
                        if (installedBundleVersion < BootstrapperApplicationModel.BundleVersion)
                        {
                            // An older installed bundle lowers the type to at most Update. A more
                            // demanding value already chosen, if it is lower, is kept.
                            installationType = (InstallationType)Math.Min((int)installationType, (int)InstallationType.Update);
                        }
                    }
                    else
                    {
                        logger.Log(LogLevels.None, "This driver bundle has not been installed before.");
                        // A bundle that was never installed forces a full Install, whatever the
                        // per-component results were.
                        installationType = InstallationType.Install;
                    }
                }
            }
            else if (effectiveAction == LaunchAction.Uninstall)
            {
                // Uninstall ignores the component versions entirely.
                installationType = InstallationType.Uninstall;
                if (silent == false)
                {
                    // Skip the custom dialog and go straight to uninstall dialog
                    if (this.Command.Display != Display.Embedded)
                    {
                        // In an interactive uninstall, the GUI starts at the named uninstall step
                        // instead of its first screen.
                        CustomBootstrapperApplication.Installer.StartStep = "StartUninstall";
                    }
                }
            }

            //////////////////////////////////////////
            // Setup the installation steps
            //////////////////////////////////////////
            Manager = new StepManager(string.Format(@"{0}\printerInformation\installerConfig.xml", proxy.GetExecutablePath()), logger, BootstrapperApplicationModel);
            // In the GUI path, MSI work starts only when the StepManager raises this event.
            Manager.DriverInstallFinished += new DriverInstallFinishedEventHandler(OnDriverInstallFinished);
            logger.Log(LogLevels.None, "Opened StepManager");

            // Set the printer model used by Analytics
            logger.Log(LogLevels.None, string.Format("Setting Analytics to printer {0}!", CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName")));
            // The analytics model name comes from config. If the config read failed, whatever
            // GetDriverConfigStringValue returns is used.
            CustomBootstrapperApplication.Analytics.SetPrinterModel(CustomBootstrapperApplication.Config.GetDriverConfigStringValue("ModelName"));

            // Check if a specific driver parameter of the command line were supplied
            var param = this.Command.GetCommandLineArgs();
            // These switches come from the engine's command line, not the raw process arguments
            // used for effectiveAction. whatToInstall defaults to "all" when /driver= is absent.
            string whatToInstall = "all";
            string silentIpAddress = null;
            bool isUsbInstall = false;
            bool isDiagnostic = false;

            for (int i = 0; i < param.Length; i++)
            {
                var p = param[i];
                // /driver specifies which driver to install (HID or WHID)
                if (p.Contains("/driver="))
                {
                    // Everything after the last '=' is taken. For example, /driver=HID gives
                    // "HID". The match uses Contains, so the switch can appear anywhere within the
                    // argument.
                    whatToInstall = p.Split('=').Last();
                }
                // /ip <address> for silent network printer setup
                else if (p.ToLower() == "/ip" && i + 1 < param.Length)
                {
                    silentIpAddress = param[++i];
                }
                else if (p.ToLower().StartsWith("/ip:"))
                {
                    silentIpAddress = p.Substring(4);
                }
                // /usb for silent USB printer setup (installs drivers only, no IP port creation)
                else if (p.ToLower() == "/usb")
                {
                    isUsbInstall = true;
                }
                // /diagnostic, /diagnostics or /support only creates a support report
                else if (p.ToLower() == "/diagnostic" || p.ToLower() == "/diagnostics" || p.ToLower() == "/support")
                {
                    isDiagnostic = true;
                }
            }

            // An address only counts as a silent trigger for installs. The branches below are
            // checked in order: embedded, then diagnostic, then silent, then GUI. Each branch
            // quits and returns, so at most one runs.
            bool hasSilentIp = silentIpAddress != null && effectiveAction == LaunchAction.Install;

            /////////////////////////////////////////////////////////
            // CALLING APF DIALOGS (Embedded User Interface Setup)
            /////////////////////////////////////////////////////////
            if (this.Command.Display == Display.Embedded)
            {
                // Uninstall Path
                if (effectiveAction == LaunchAction.Uninstall)
                {
                    // Embedded display, such as a call from Windows Settings, only supports
                    // uninstall. BPU processes are ended before the MSI uninstall starts.
                    logger.Log(LogLevels.None, "Calling MSI uninstall from embedded...");
                    BootstrapperApplicationModel.CatchAndTerminateBPUInstances();
                    BootstrapperApplicationModel.Uninstall();
                }
                else
                {
                    logger.Log(LogLevels.Error, $"Unsupported command action for embedded mode: [{effectiveAction}]");
                }
                // Embedded mode quits straight away for any action, even an unsupported one.
                this.Engine.Quit(0);
                return;
            }

            /////////////////////////////////////////////////////////
            // SUPPORT REPORT ONLY (no install or uninstall)
            /////////////////////////////////////////////////////////
            if (isDiagnostic)
            {
                // Diagnostic mode needs visible text output, so a console is allocated first.
                OpenConsole();
                Console.WriteLine();
                Console.WriteLine("Generating the Syranex support report. This may take a few minutes...");
                logger.Log(LogLevels.Warning, "Display None, No Launch Action. Just Diagnostics");

                // Taken in UTC so the report's LastWriteTimeUtc can be compared with it. Only a
                // zip written after this moment counts as this run's report.
                DateTime diagnosticStart = DateTime.UtcNow;
                var diagnosticProcess = new ElevatedProcessHelper(logger);
                bool reportedSuccess = false;
                // The finished callback records the outcome and releases the wait loop below.
                diagnosticProcess.SubscribeToClientFinished((sender, e) =>
                {
                    reportedSuccess = e.Succeeded;
                    applyFinished = true;
                });

                try
                {
                    // The loop is entered only if the diagnostic process actually started.
                    // Otherwise the code goes straight on to cleanup and the report check.
                    if (diagnosticProcess.RunDiagnostic())
                    {
                        while (!applyFinished)
                        {
                            Thread.Sleep(50);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(LogLevels.Error, "Failed to run the diagnostic process: " + ex.Message);
                }

                // Cleanup runs whether the diagnostic succeeded, failed to start or threw.
                diagnosticProcess.Cleanup();

                FileInfo report = GetLatestDiagnosticZip();
                // A zip older than diagnosticStart comes from an earlier run, so it is treated as
                // no report at all.
                if (report != null && report.LastWriteTimeUtc >= diagnosticStart)
                {
                    // A failure reported by the process only adds a warning when a fresh zip still
                    // exists.
                    if (!reportedSuccess)
                    {
                        logger.Log(LogLevels.Warning, "Diagnostic process reported failures; the support report may be incomplete.");
                        Console.WriteLine("Warning: some information could not be collected.");
                        Console.WriteLine("The support report may be incomplete.");
                    }
                    logger.Log(LogLevels.Warning, "Support report created: " + report.FullName);
                    Console.WriteLine("Support report created:");
                    Console.WriteLine("  " + report.FullName);
                    OpenDiagnosticOutputInExplorer(report);
                }
                else
                {
                    logger.Log(LogLevels.Warning, "Diagnostic process failed; no support report was created.");
                    Console.WriteLine("Error: The support report could not be created.");
                    Console.WriteLine("See the installer log for details.");
                }

                // The console stays open until the user presses Enter, then the engine quits with
                // 0.
                CloseConsole();
                Engine.Quit(0);
                return;
            }

            /////////////////////////////////////////////////////////////////
            // SILENT INSTALL/UNINSTALL WITH DRIVER WORK IN ELEVATED PROCESS
            /////////////////////////////////////////////////////////////////
            if (silent || hasSilentIp || isUsbInstall)
            {
                // Silent mode runs when the engine display is None, /q or /quiet is given, an
                // install has an /ip address, or /usb is given. Driver work runs in a separate
                // elevated process, and the MSI step follows in its finished callback.
                var elevatedProcess = new ElevatedProcessHelper(logger);
                // Both flags are reset before any handler can fire, so a leftover value cannot end
                // the wait loop early.
                applyFinished = false;
                receivedProgressUpdate = false;
                // A successful MSI step ends the wait through these model events, not through the
                // elevated process.
                BootstrapperApplicationModel.InstallationCompleted += (s, e) => { applyFinished = true; };
                BootstrapperApplicationModel.InstallationFailed += (s, e) => { applyFinished = true; };

                // Each progress message only sets a flag here. The wait loop sends the
                // acknowledgement, so several updates between two polls produce one
                // acknowledgement.
                elevatedProcess.SubscribeToProcessUpdates((sender, e) =>
                {
                    logger.Log(LogLevels.Warning, string.Format("(Un)installation Progress {0}%", e.PercentWhole));
                    receivedProgressUpdate = true;
                });

                if (effectiveAction == LaunchAction.Install)
                {
                    logger.Log(LogLevels.None, "Display None, Launch Action Install.");
                    // This runs after the driver install. On success the port or USB work happens
                    // before the MSI install. On failure the wait loop is released without any MSI
                    // work.
                    elevatedProcess.SubscribeToClientFinished((sender, e) =>
                    {
                        if (e.Succeeded)
                        {
                            // If IP address was provided, create the TCP/IP port
                            if (silentIpAddress != null)
                            {
                                logger.Log(LogLevels.None, string.Format("Silent install with IP address: {0}", silentIpAddress));
                                // Creating the network port happens before the MSI install starts.
                                CreateTcpIpPrinterPort(silentIpAddress, logger);
                            }
                            else if (isUsbInstall)
                            {
                                // This blocks the callback on a console prompt until the user
                                // plugs in the printer or detection gives up.
                                if (!PromptAndWaitForUsbPrinter(logger))
                                {
                                    logger.Log(LogLevels.Error, "USB printer was not detected. Aborting MSI install.");
                                    // No MSI install will run to raise the completion events, so
                                    // the wait loop has to be released here.
                                    applyFinished = true;
                                    return; // Abort MSI install
                                }
                            }

                            logger.Log(LogLevels.None, "Calling MSI install...");
                            BootstrapperApplicationModel.CatchAndTerminateBPUInstances();
                            // After this call, the InstallationCompleted or InstallationFailed
                            // handler sets applyFinished.
                            BootstrapperApplicationModel.Install();
                        }
                        else
                        {
                            applyFinished = true;
                        }
                    });

                    // Check if USB printer is already connected before driver installation
                    if (isUsbInstall && IsUsbPrinterAlreadyConnected())
                    {
                        // Show user-friendly message
                        AllocConsole();
                        // When the printer is already plugged in, the elevated install is never
                        // started. The user is told on a console, and the code then reaches
                        // cleanup and Quit(0).
                        Console.WriteLine();
                        Console.WriteLine("Error: The USB cable is already connected to the printer.");
                        Console.WriteLine("Please unplug the USB cable and run the installer again.");
                        Console.WriteLine("The driver must be installed before the printer is connected.");
                        Console.WriteLine();
                        Console.WriteLine("Press Enter to exit...");
                        Console.ReadLine();
                        FreeConsole();

                        logger.Log(LogLevels.Error, "USB printer is already connected. Cannot install driver. Aborting.");
                    }
                    else if (elevatedProcess.Install(whatToInstall))
                    {
                        // Polls every 10 ms and acknowledges any pending progress update to the
                        // elevated process until an end state sets applyFinished.
                        while (!applyFinished)
                        {
                            if (receivedProgressUpdate)
                            {
                                receivedProgressUpdate = false;
                                elevatedProcess.SendProgressCompleteMessage();
                            }
                            Thread.Sleep(10);
                        }
                    }
                }
                else if (effectiveAction == LaunchAction.Uninstall)
                {
                    logger.Log(LogLevels.None, "Display None, Launch Action Uninstall.");
                    // Same pattern as install: the driver uninstall runs first, and only its
                    // success leads on to the MSI uninstall.
                    elevatedProcess.SubscribeToClientFinished((sender, e) =>
                    {
                        if (e.Succeeded)
                        {
                            logger.Log(LogLevels.None, "Calling MSI uninstall...");
                            BootstrapperApplicationModel.CatchAndTerminateBPUInstances();
                            BootstrapperApplicationModel.Uninstall();
                        }
                        else
                        {
                            applyFinished = true;
                        }
                    });

                    if (elevatedProcess.Uninstall(whatToInstall))
                    {
                        // Wait until the uninstall has finished.
                        while (!applyFinished)
                        {
                            // The uninstall wait polls every 500 ms and sends no progress
                            // acknowledgements.
                            Thread.Sleep(500);
                        }
                    }
                }

                // Silent mode always quits with 0, whatever the outcome.
                elevatedProcess.Cleanup();
                Engine.Quit(0);
                return;
            }


            ///////////////////////////////////////////////////
            // GUI INSTALLER CUSTOM 8-STEP SCREEN CONTROL FLOW
            ///////////////////////////////////////////////////
            try 
            {
                // InitGUI must return true for the form to run. Otherwise the code goes straight
                // to the final Quit.
                if (CustomBootstrapperApplication.Installer.InitGUI() == true)
                {
                    logger.Log(LogLevels.None, "Calling Application.Run...");
                    // Blocks this thread until the form closes. OnInstallerFormClosing also calls
                    // Engine.Quit during that close.
                    Application.Run(CustomBootstrapperApplication.Installer);
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevels.None, "Exception caught! Message: " + ex.Message);
                logger.Log(LogLevels.None, "Callstack" + ex.StackTrace);

                // Exceptions from the GUI loop are logged and sent to analytics rather than
                // rethrown, so Run still reaches the final Quit.
                CustomBootstrapperApplication.Analytics.SendException("Main", ex);
            }

            logger.Log(LogLevels.None, "Reached the end...");
            // Guards the final quit in case Engine is not set.
            if (Engine != null)
            {
                Engine.Quit(0);
            }
        }

        /// <summary>
        /// Runs the same flow with a file logger instead of the engine's log.
        /// </summary>
        public void TestRun()
        {
            this.isRunningWithoutWix = true;
            this.Run();
        }
        

        /// <summary>
        /// Shuts down the captured dispatcher and then asks the engine to quit, so closing the form
        /// ends the whole application.
        /// </summary>
        private void OnInstallerFormClosing(object sender, FormClosingEventArgs e)
        {
            // Cleanup dispatcher
            this.ShutdownDispatcher();

            Engine?.Quit(0);
        }

        
        /// <summary>
        /// Handler for StepManager's DriverInstallFinished event. On success it runs the MSI action
        /// chosen in Run. On failure it does nothing.
        /// </summary>
        private void OnDriverInstallFinished(object sender, DriverInstallFinishedEventArgs e)
        {
            if (e.Succeeded)
            {
                // If driver install succeeded and BPU still has to be installed or updated
                if (bpuInstallationType != InstallationType.NotNeeded)
                {
                    // BPU processes are ended only when BPU itself will be installed or updated.
                    BootstrapperApplicationModel.CatchAndTerminateBPUInstances();
                }

                switch (installationType)
                {
                    case InstallationType.Install:
                        logger.Log(LogLevels.None, "Calling MSI Install...");
                        BootstrapperApplicationModel.Install();
                        break;
                    case InstallationType.Uninstall:
                        logger.Log(LogLevels.None, "Calling MSI Uninstall...");
                        BootstrapperApplicationModel.Uninstall();
                        break;
                    case InstallationType.Update:
                        logger.Log(LogLevels.None, "Calling MSI Update...");
                        BootstrapperApplicationModel.Update();
                        break;
                    case InstallationType.Repair:
                        logger.Log(LogLevels.None, "Calling MSI Repair...");
                        BootstrapperApplicationModel.Repair();
                        break;
                    case InstallationType.NotNeeded:
                        logger.Log(LogLevels.None, "MSI Installation Not Needed...");
                        break;
                    default:
                        // Any InstallationType value not listed here throws.
                        throw new NotSupportedException();
                }
            }
        }


        /// <summary>
        /// True only when BPU is installed at one exact version and the old installer file exists
        /// at the fixed cache path. The Installed flag short-circuits first, so ToString never runs
        /// on a null version.
        /// </summary>
        private bool BpuRc6Installed()
        {
            return syranexPrintUtilityInstalled && 
                syranexPrintUtilityVersionInstalled.ToString() == "1.0.0.514" &&
                File.Exists(Path.Combine(@"C:\ProgramData\Package Cache" +
                @"\{6c57ff0c-c7d8-4a9b-bff5-d8a67a505a17}", "J7300 Driver Installer.exe"));
        }


        /// <summary>
        /// All conditions must hold: the driver at one exact version with its cached installer
        /// present, BPU at one exact version with its cached MSI present, and no BPU shortcut in
        /// the all-users Start Menu. Each Installed flag is checked before its version's ToString.
        /// </summary>
        private bool Bpu1_2NeedsReinstall()
        {
            // Detection of J7300 1.2 and BPU 1.2 Installation without Start Menu icon
            return j7300DriverInstalled &&
            j7300VersionInstalled.ToString() == "5.3.2.103" &&
            File.Exists(Path.Combine(@"C:\ProgramData\Package Cache" +
            @"\{267bff8c-14ae-4d24-81f3-0022956df431}", "J7300 Driver Installer.exe")) &&
            syranexPrintUtilityInstalled &&
            syranexPrintUtilityVersionInstalled.ToString() == "2.2.0.503" &&
            File.Exists(Path.Combine(@"C:\ProgramData\Package Cache" +
            @"\{2FB9C6D6-AAA0-45B2-B2F0-56ABFCEA5180}v2.2.0.503", "SyranexPrintUtility.msi")) &&
            !File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", "Syranex Corp", "Syranex Print Utility", "Syranex Print Utility.lnk"));
        }


        private void OpenConsole()
        {
            // AllocConsole returns false if a console already exists or cannot be created. In that
            // case hasConsole stays false and CloseConsole will skip its prompt.
            hasConsole = AllocConsole();
            if (!hasConsole)
                return;

            // Allocate console and redirect standard output
            var standardOutput = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
            // Rebinds Console.Out to the new console's standard output. AutoFlush makes each line
            // show immediately.
            Console.SetOut(standardOutput);
        }


        private void CloseConsole()
        {
            // Only a console that OpenConsole allocated is paused and freed here.
            if (!hasConsole)
                return;

            Console.WriteLine();
            Console.WriteLine("Press Enter to exit...");
            // Holds the window open until Enter, so the user can read the report path before the
            // console goes away.
            Console.ReadLine();
            FreeConsole();
            hasConsole = false;
        }


        /// <summary>
        /// Checks if a USB printer is already connected.
        /// Returns true if a Syranex printer is detected on USB port.
        /// </summary>
        private bool IsUsbPrinterAlreadyConnected()
        {
            // A one-time check with no waiting, used before install starts.
            var usbHelper = new UsbPrinterHelper(proxy, Config, logger);
            // Do a quick one-time check without waiting
            // A printer would only be found if it's already physically connected
            return usbHelper.FindConnectedPrinter() != null;
        }

        /// <summary>
        /// Prompts user to plug in USB printer and waits for detection.
        /// Returns true if printer was detected within timeout, false otherwise.
        /// </summary>
        private bool PromptAndWaitForUsbPrinter(ILogger log)
        {
            // Allocate console to show messages to user
            AllocConsole();

            // Called from the silent install's finished callback, so the MSI install waits on this
            // prompt. The finally block frees the console on every path, including exceptions.
            try
            {
                Console.WriteLine();
                Console.WriteLine("The driver has been installed successfully.");
                Console.WriteLine("Please plug the USB cable into your printer, then press Enter...");
                // Waits for Enter before searching, giving the user time to plug in the cable.
                Console.ReadLine();

                var usbHelper = new UsbPrinterHelper(proxy, Config, log);
                // Find the printer but do not create a port - installer_utilities will handle the port
                bool detected = usbHelper.WaitForPrinterRegistryKey();

                if (detected)
                {
                    Console.WriteLine("Printer detected. Continuing installation...");
                    Console.WriteLine();
                }
                else
                {
                    Console.WriteLine("Error: The printer was not detected within 30 seconds.");
                    Console.WriteLine("Please ensure the USB cable is properly connected and try again.");
                    Console.WriteLine();
                }

                // False makes the caller skip the MSI install and release the silent wait loop.
                return detected;
            }
            finally
            {
                FreeConsole();
            }
        }

        /// <summary>
        /// Creates a TCP/IP printer port with the specified IP address.
        /// </summary>
        private void CreateTcpIpPrinterPort(string ipAddress, ILogger log)
        {
            var networkHelper = new NetworkPrinterHelper(proxy, Config, log);
            // The helper receives the address exactly as parsed from /ip or /ip:, with no
            // validation here.
            networkHelper.SetupNetworkPrinter(ipAddress, null);
        }


        public void ShutdownDispatcher()
        {
            // Uses the dispatcher captured at the start of Run.
            Dispatcher.InvokeShutdown();
        }


        private string GetDiagnosticOutputDirectory()
        {
            // Both GetLatestDiagnosticZip and OpenDiagnosticOutputInExplorer build the report
            // location from this one method.
            return Path.Combine(Path.GetTempPath(), "SyranexDriverDiagnostics");
        }


        private FileInfo GetLatestDiagnosticZip()
        {
            var outputDir = GetDiagnosticOutputDirectory();
            // With no output folder there can be no report, so the caller treats null as a failed
            // run.
            if (!Directory.Exists(outputDir))
                return null;

            var dirInfo = new DirectoryInfo(outputDir);
            // Picks the support zip with the newest LastWriteTime. It returns null when no file
            // matches.
            return dirInfo.EnumerateFiles("Syranex_Support_*.zip")
                .OrderByDescending(f => f.LastWriteTime)
                .FirstOrDefault();
        }


        private void OpenDiagnosticOutputInExplorer(FileInfo report)
        {
            var outputDir = GetDiagnosticOutputDirectory();
            try
            {
                if (report != null)
                {
                    // /select opens the folder with the report file highlighted. The quotes keep
                    // paths with spaces intact.
                    Process.Start("explorer.exe", @"/select,""" + report.FullName + @"""");
                }
                else
                {
                    // Without a report, the output folder itself is opened.
                    Process.Start("explorer.exe", @"""" + outputDir + @"""");
                }
            }
            catch (Exception ex)
            {
                // A failure to open Explorer is only logged and never interrupts the caller.
                logger.Log(LogLevels.Warning, "Failed to open file explorer: " + ex.Message);
            }
        }
    }
}
