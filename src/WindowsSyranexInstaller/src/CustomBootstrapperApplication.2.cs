using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WindowsSyranexInstaller.src.com.SyriNia.Analytics;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;
using LogLevel = WindowsSyranexInstaller.src.com.SyriNia.Logging.LogLevel;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;

namespace WindowsSyranexInstaller.src
{
    /// <summary>
    /// The Burn bootstrapper entry point. It detects installed versions, chooses install, update or
    /// skip for the utility and the service, and then runs embedded, silent or wizard mode.
    /// </summary>
    public class CustomBootstrapperApplication : BootstrapperApplication
    {
        /// <summary>
        /// Static state shared with the GUI, the step logic and the model for the whole process
        /// lifetime.
        /// </summary>
        public static global::com.SyriNia.Installer.InstallerMain Installer = new global::com.SyriNia.Installer.InstallerMain();
        public static com.SyriNia.InstallerConfigXml.InstallerConfig Config = new com.SyriNia.InstallerConfigXml.InstallerConfig();
        public static InstallerAnalytics Analytics = new InstallerAnalytics();
        public static StepManager Manager;
        public static BootstrapperApplicationModel BootstrapperApplicationModel;
        public static System.Windows.Threading.Dispatcher Dispatcher { get; set; }
        public static global::com.Microsoft.Windows.ISystemProxy proxy = global::com.Microsoft.Windows.WindowsProxy.GetSystemProxy();
        public static ILogger logger;
        private const string logFilename = "SyranexDriverInstallerLog.txt";

        private bool isRunningWithoutWix = false;

        private bool syranexPrintUtilityInstalled = false;
        private Version syranexPrintUtilityVersionInstalled = null;
        private bool syranexCommunicationServiceInstalled = false;
        private Version syranexCommunicationServiceVersionInstalled = null;
        private bool j7300DriverInstalled = false;
        private Version j7300VersionInstalled = null;
        private InstallationType bpuInstallationType;
        private InstallationType bcsInstallationType;
        private InstallationType installationType;

        public bool IsRunningWithoutWiX
        {
            get
            {
                return isRunningWithoutWix;
            }
        }
        protected override void Run()
        {
            Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            this.Engine.Detect();

            WindowsServices.EnvironmentManager envManager = new WindowsServices.EnvironmentManager(new FileLogger("EnvironmentManager.log"));
            syranexPrintUtilityVersionInstalled = envManager.GetInstalledSyranexPrintUtilityVersion();
            syranexPrintUtilityInstalled = syranexPrintUtilityVersionInstalled != null;
            syranexCommunicationServiceVersionInstalled = envManager.GetInstalledSyranexCommunicationServiceVersion();
            syranexCommunicationServiceInstalled = syranexCommunicationServiceVersionInstalled != null;
            j7300VersionInstalled = envManager.GetInstalledJ7300DriverVersion();
            j7300DriverInstalled = j7300VersionInstalled != null;
            // Built after the installed versions are read, from the same EnvironmentManager and
            // the raw command-line arguments.
            BootstrapperApplicationModel = new BootstrapperApplicationModel(new CustomBootstrapperApplicationProxy(this), envManager, this.Command.GetCommandLineArgs());
            Installer.FormClosing += OnInstallerFormClosing;

            // The logger is created here, so nothing before this point may use it.
            // EnvironmentManager writes to its own log file instead.
            if (IsRunningWithoutWiX)
            {
                logger = new FileLogger(logFilename);
            }
            else
            {
                logger = new WixLogger(this);
            }
            Installer.mLogger = logger;
            logger.Log(LogLevel.Log, "****************************************************************");
            logger.Log(LogLevel.Log, "****      Starting Syranex Windows Driver Installer log...    ****");
            logger.Log(LogLevel.Log, "****************************************************************");
            logger.Log(LogLevel.Log, "Executable Path: " + proxy.GetExecutablePath());
            logger.Log(LogLevel.Log, "BPU Installed: " + syranexPrintUtilityInstalled.ToString());
            logger.Log(LogLevel.Log, "BPU Packge Version: " + BootstrapperApplicationModel.BpuPackageVersion?.ToString());
            logger.Log(LogLevel.Log, "BCS Installed: " + syranexCommunicationServiceInstalled.ToString());
            logger.Log(LogLevel.Log, "BCS Packge Version: " + BootstrapperApplicationModel.BcsPackageVersion?.ToString());
            logger.Log(LogLevel.Log, "J7300 Driver Installed: " + j7300DriverInstalled.ToString());
            logger.Log(LogLevel.Log, "Bundle Version: " + BootstrapperApplicationModel.BundleVersion?.ToString());
            logger.Log(LogLevel.Log, "Command.Action: " + this.Command.Action.ToString());
            logger.Log(LogLevel.Log, "Command.Display: " + this.Command.Display.ToString());
            logger.Log(LogLevel.Log, string.Format("Loading Config Information"));
            string installerConfigPath = string.Format("{0}\\printerInformation\\installerConfig.xml", proxy.GetExecutablePath());
            // Lists the embedded resource names in the log only.
            foreach (string name in System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                logger.Log(LogLevel.Log, string.Format("[{0}]", name));
            }
            // A failed read is only logged. Run continues without assigning Installer.ConfigData
            // and still reads ModelName from Config later.
            if (Config.ReadConfigFile(installerConfigPath, logger))
            {
                Installer.ConfigData = Config;
                logger.Log(LogLevel.Log, string.Format("Success reading [{0}]!", installerConfigPath));
            }
            else
            {
                logger.Log(LogLevel.Log, string.Format("Error reading [{0}]!", installerConfigPath));
            }
            // Only Install and Uninstall assign installationType. Any other launch action leaves
            // it at the enum's default value.
            if (Command.Action == LaunchAction.Install)
            {
                bpuInstallationType = InstallationType.Install;
                // Without a package version or an installed copy, the utility stays at Install.
                // Inside this block the installed version is non-null, because the flag was
                // derived from it.
                if (BootstrapperApplicationModel.BpuPackageVersion != null && syranexPrintUtilityInstalled)
                {
                    logger.Log(LogLevel.Log, "Detected BPU already installed. Installed BPU version: " + syranexPrintUtilityVersionInstalled.ToString());

                    // Both old-release cases hand off to a separate uninstaller and end this
                    // process, so nothing after this block runs in either case.
                    if (BpuRc6Installed() || Bpu1_2NeedsReinstall())
                    {
                        string previousVersionBundlePath = string.Empty;
                        // RC6 is tested first, so if both checks are true the RC6 bundle path is
                        // the one passed on.
                        if (BpuRc6Installed())
                        {
                            logger.Log(LogLevel.Log, "Detected BPU RC6 Installed. Launching separate uninstall process.");
                            previousVersionBundlePath = System.IO.Path.Combine(@"C:\ProgramData\Package Cache\{6c57ff0c-c7d8-4a9b-bff5-d8a67a505a17}", "J7300 Driver Installer.exe");
                        }
                        else if (Bpu1_2NeedsReinstall())
                        {
                            logger.Log(LogLevel.Log, "Detected J7300 1.2 and BPU 1.2 installed. Launching separate uninstall process.");
                            previousVersionBundlePath = Path.Combine(@"C:\ProgramData\Package Cache\{2FB9C6D6-AAA0-45B2-B2F0-56ABFCEA5180}v2.2.0.503", "SyranexPrintUtility.msi");
                        }
                        // Running print utility instances are terminated before the old release is
                        // removed; the MSI calls below do the same first.
                        BootstrapperApplicationModel.CatchAndTerminateBPUInstances();

                        //Launch PreviousVersionUninstaller.exe with Process.Start()
                        Process PreviousVersionUninstaller = new Process();
                        PreviousVersionUninstaller.StartInfo.UseShellExecute = true;
                        PreviousVersionUninstaller.StartInfo.WorkingDirectory = proxy.GetExecutablePath();
                        PreviousVersionUninstaller.StartInfo.FileName = Path.Combine(proxy.GetExecutablePath(), "PreviousVersionUninstaller.exe");
                        // The first argument is the old bundle or MSI path and the second is this
                        // bootstrapper's original launch path. Both are quoted so that paths with
                        // spaces arrive as single arguments.
                        PreviousVersionUninstaller.StartInfo.Arguments = string.Format("\"{0}\" \"{1}\"", previousVersionBundlePath, Path.Combine(BootstrapperApplicationModel.OriginalLaunchDir, BootstrapperApplicationModel.OriginalLaunchFilename));
                        // The "runas" verb requests elevation and takes effect only because
                        // UseShellExecute is true.
                        PreviousVersionUninstaller.StartInfo.Verb = "runas";
                        PreviousVersionUninstaller.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        PreviousVersionUninstaller.Start();

                        // The uninstaller is started without waiting for it. Kill ends this
                        // process at once, so Run never returns from this point.
                        this.Engine.Quit(0);
                        Process.GetCurrentProcess().Kill();
                    }
                    else if (syranexPrintUtilityVersionInstalled >= BootstrapperApplicationModel.BpuPackageVersion)
                    {
                        bpuInstallationType = InstallationType.NotNeeded;
                    }
                    else if (syranexPrintUtilityVersionInstalled < BootstrapperApplicationModel.BpuPackageVersion)
                    {
                        bpuInstallationType = InstallationType.Update;
                    }
                    else if (syranexPrintUtilityVersionInstalled > BootstrapperApplicationModel.BpuPackageVersion)
                    {
                        bpuInstallationType = InstallationType.NotNeeded;
                    }
                }
                bcsInstallationType = InstallationType.Install;
                if (BootstrapperApplicationModel.BcsPackageVersion != null && syranexCommunicationServiceInstalled)
                {
                    if (syranexCommunicationServiceVersionInstalled >= BootstrapperApplicationModel.BcsPackageVersion)
                    {
                        bcsInstallationType = InstallationType.NotNeeded;
                    }
                    else if (syranexCommunicationServiceVersionInstalled < BootstrapperApplicationModel.BcsPackageVersion)
                    {
                        bcsInstallationType = InstallationType.Update;
                    }
                    else if (syranexCommunicationServiceVersionInstalled > BootstrapperApplicationModel.BcsPackageVersion)
                    {
                        bcsInstallationType = InstallationType.NotNeeded;
                    }
                }

                // The combined type is whichever of the two has the smaller underlying enum value,
                // so the declaration order of InstallationType decides which need wins when the
                // utility and the service disagree.
                installationType = (InstallationType)Math.Min((int)bpuInstallationType, (int)bcsInstallationType);

                if (Config.GetDriverConfigStringValue("ModelName") == "J7300")
                {
                    if (!j7300DriverInstalled)
                    {
                        logger.Log(LogLevel.Log, "This is the J7300 driver installer and J7300 has not been installed before.");
                        // Overrides whatever the utility and service comparisons decided.
                        installationType = InstallationType.Install;
                    }
                    else
                    {
                        logger.Log(LogLevel.Log, "This is the J7300 driver installer and J7300 has already been installed once before.");
                        if (j7300VersionInstalled < BootstrapperApplicationModel.BundleVersion)
                        {
                            // Lowers the plan to Update only when it currently ranks above Update;
                            // an Install chosen earlier is kept. A null BundleVersion makes this
                            // comparison false, so the plan is left unchanged.
                            installationType = (InstallationType)Math.Min((int)installationType, (int)InstallationType.Update);
                        }
                    }
                }
            }
            else if (Command.Action == LaunchAction.Uninstall)
            {
                installationType = InstallationType.Uninstall;
                // The wizard opens at the uninstall step only when a UI is shown. Embedded and
                // silent runs return before the GUI starts.
                if (Command.Display != Display.Embedded && Command.Display != Display.None)
                {
                    Installer.StartStep = "StartUninstall";
                }
            }

            // Uses the same config path that was read into Config above.
            Manager = new StepManager(string.Format("{0}\\printerInformation\\installerConfig.xml", proxy.GetExecutablePath()), logger, BootstrapperApplicationModel);
            Manager.DriverInstallFinished += OnDriverInstallFinished;
            logger.Log(LogLevel.Log, "Opened StepManager");

            logger.Log(LogLevel.Log, string.Format("Setting Analytics to printer {0}!", Config.GetDriverConfigStringValue("ModelName")));
            CustomBootstrapperApplication.Analytics.SetPrinterModel(Config.GetDriverConfigStringValue("ModelName"));

            // Embedded mode supports only uninstall. Any other action is logged as an error, and
            // the process still quits with exit code 0 without showing the GUI.
            if (Command.Display == Display.Embedded)
            {
                if (Command.Action == LaunchAction.Uninstall)
                {
                    logger.Log(LogLevel.Log, "Calling MSI uninstall from embedded...");
                    BootstrapperApplicationModel.CatchAndTerminateBPUInstances();
                    BootstrapperApplicationModel.Uninstall();
                }
                else
                {
                    logger.Log(LogLevel.Error, string.Format("Unsupported command action for embedded mode: [{0}]", Command.Action.ToString()));
                }
                this.Engine.Quit(0);
                return;
            }
            else if (Command.Display == Display.None)
            {

                foreach (string arg in Command.GetCommandLineArgs())
                {
                    if (arg.Contains("/driver="))
                    {
                        string driver = arg.Split('=').Last<string>();
                    }
                }

                ElevatedProcessHelper elevatedProcess = new ElevatedProcessHelper(logger);
                bool clientFinished = false;
                bool recievedProgressUpdate = false;
                elevatedProcess.SubscribeToProcessUpdates((object sender, InterProcessCommunication.ProgressUpdateEventEventArgs e) =>
                {
                    logger.Log(LogLevel.Debug, string.Format("(Un)installation Progress {0}%", e.PercentWhole));
                    recievedProgressUpdate = true;
                });

                if (Command.Action == LaunchAction.Install)
                {
                    logger.Log(LogLevel.Log, "Display None, Launch Action Install.");
                    // The MSI install runs only after the elevated client reports success. That
                    // report is also the only thing that ends the wait loop below.
                    elevatedProcess.SubscribeToClientFinished((object sender, InterProcessCommunication.ClientProcessFinishedEventArgs e) =>
                    {
                        if (e.Succeeded)
                        {
                            logger.Log(LogLevel.Log, "Calling MSI install...");
                            BootstrapperApplicationModel.CatchAndTerminateBPUInstances();
                            BootstrapperApplicationModel.Install();
                            clientFinished = true;
                        }
                    });

                    if (elevatedProcess.Install("all"))
                    {
                        // Polls every 10 ms. Several progress updates arriving between two polls
                        // are acknowledged with a single message, because the flag only records
                        // that at least one arrived.
                        while (!clientFinished)
                        {
                            if (recievedProgressUpdate)
                            {
                                recievedProgressUpdate = false;
                                elevatedProcess.SendProgressCompleteMessage();
                            }
                            Thread.Sleep(10);
                        }
                    }
                }
                else if (Command.Action == LaunchAction.Uninstall)
                {
                    logger.Log(LogLevel.Log, "Display None, Launch Action Uninstall.");
                    elevatedProcess.SubscribeToClientFinished((object sender, InterProcessCommunication.ClientProcessFinishedEventArgs e) =>
                    {
                        if (e.Succeeded)
                        {
                            logger.Log(LogLevel.Log, "Calling MSI uninstall...");
                            BootstrapperApplicationModel.CatchAndTerminateBPUInstances();
                            BootstrapperApplicationModel.Uninstall();
                            clientFinished = true;
                        }
                    });

                    if (elevatedProcess.Uninstall("all"))
                    {
                        // Uninstall polls every 500 ms and sends no progress acknowledgements.
                        while (!clientFinished)
                        {
                            Thread.Sleep(500);
                        }
                    }
                }
                // Reached whether Install or Uninstall returned true or false.
                elevatedProcess.Cleanup();
                this.Engine.Quit(0);
                return;
            }

            try
            {
                // Application.Run is reached only when InitGUI returns true; otherwise execution
                // falls through to Quit.
                if (Installer.InitGUI())
                {
                    logger.Log(LogLevel.Log, "Calling Application.Run...");
                    Application.Run(Installer);
                }
            }
            catch (Exception e)
            {
                logger.Log(LogLevel.Log, "Exception caught! Message: " + e.Message);
                logger.Log(LogLevel.Log, "Callstack" + e.StackTrace);
                Analytics.SendException("Main", e);
            }
            logger.Log(LogLevel.Log, "Reached the end...");
            this.Engine?.Quit(0);
        }

        /// <summary>
        /// Logs to a file instead of the WiX engine log, then runs the normal flow.
        /// </summary>
        public void TestRun()
        {
            isRunningWithoutWix = true;
            Run();
        }

        /// <summary>
        /// Closing the wizard shuts down the dispatcher captured in Run and quits the engine with
        /// exit code 0.
        /// </summary>
        void OnInstallerFormClosing(object sender, FormClosingEventArgs e)
        {
            ShutdownDispatcher();
            this.Engine?.Quit(0);
        }

        /// <summary>
        /// Runs the package action only when the driver step succeeded; on failure nothing is
        /// called. Any installationType not listed throws NotSupportedException.
        /// </summary>
        void OnDriverInstallFinished(object sender, DriverInstallFinishedEventArgs e)
        {
            if (e.Succeeded)
            {
                // During uninstall runs this field is never assigned and keeps the enum's default
                // value.
                if (bpuInstallationType != InstallationType.NotNeeded)
                {
                    BootstrapperApplicationModel.CatchAndTerminateBPUInstances();
                }
                switch (installationType)
                {
                    case InstallationType.Install:
                        logger.Log(LogLevel.Log, "Calling MSI Install...");
                        BootstrapperApplicationModel.Install();
                        break;
                    case InstallationType.Uninstall:
                        logger.Log(LogLevel.Log, "Calling MSI Uninstall...");
                        BootstrapperApplicationModel.Uninstall();
                        break;
                    case InstallationType.Update:
                        logger.Log(LogLevel.Log, "Calling MSI Update...");
                        BootstrapperApplicationModel.Update();
                        break;
                    case InstallationType.Repair:
                        logger.Log(LogLevel.Log, "Calling MSI Repair...");
                        BootstrapperApplicationModel.Repair();
                        break;
                    case InstallationType.NotNeeded:
                        logger.Log(LogLevel.Log, "MSI Installation Not Needed...");
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        private bool BpuRc6Installed()
        {
            // The && chain short-circuits, so ToString is never called on a null version. The
            // match is on the exact four-part string and requires the cached old bundle to exist.
            return syranexPrintUtilityInstalled
                    && syranexPrintUtilityVersionInstalled.ToString() == "1.0.0.514" //BPU RC6
                    && File.Exists(System.IO.Path.Combine(@"C:\ProgramData\Package Cache\{6c57ff0c-c7d8-4a9b-bff5-d8a67a505a17}", "J7300 Driver Installer.exe"));
        }

        /// <summary>
        /// Every condition must hold. Because of the last one, a present Start Menu shortcut for
        /// the print utility rules out the reinstall.
        /// </summary>
        private bool Bpu1_2NeedsReinstall()
        {
            //It needs reinstall if it currently has both
            return j7300DriverInstalled
                    && j7300VersionInstalled.ToString() == "5.3.2.103" //J7300 1.2
                    && File.Exists(System.IO.Path.Combine(@"C:\ProgramData\Package Cache\{267bff8c-14ae-4d24-81f3-0022956df431}", "J7300 Driver Installer.exe"))
                    && syranexPrintUtilityInstalled
                    && syranexPrintUtilityVersionInstalled.ToString() == "2.2.0.503" //BPU 1.2
                    && File.Exists(Path.Combine(@"C:\ProgramData\Package Cache\{2FB9C6D6-AAA0-45B2-B2F0-56ABFCEA5180}v2.2.0.503", "SyranexPrintUtility.msi"))
                    && !File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", "Syranex Corp", "Syranex Print Utility", "Syranex Print Utility.lnk"));
        }

        public void ShutdownDispatcher()
        {
            // Dispatcher is assigned at the start of Run, so a call made before Run has started
            // throws NullReferenceException.
            CustomBootstrapperApplication.Dispatcher.InvokeShutdown();
        }
    }

    /// <summary>
    /// Handed to BootstrapperApplicationModel. It re-raises the bootstrapper's engine events and
    /// forwards plan, apply, quit, log and string-variable access to the engine.
    /// </summary>
    class CustomBootstrapperApplicationProxy : IBootstrapperApplicationProxy
    {
        private CustomBootstrapperApplication CustomBootstrapperApplication { get; set; }
        public string this[string name]
        {
            get
            {
                // Returns null when the engine has no string variable of that name. The setter
                // writes without that check.
                return CustomBootstrapperApplication.Engine.StringVariables.Contains(name)
                    ? CustomBootstrapperApplication.Engine.StringVariables[name] : null;
            }
            set
            {
                CustomBootstrapperApplication.Engine.StringVariables[name] = value;
            }
        }
        public event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
        public event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage;
        public event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress;
        public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<ApplyBeginEventArgs> ApplyBegin;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
        public event EventHandler<ExecuteFilesInUseEventArgs> ExecuteFilesInUse;
        public event EventHandler<PlanRelatedBundleEventArgs> PlanRelatedBundle;
        public CustomBootstrapperApplicationProxy(CustomBootstrapperApplication customBootstrapperApplication)
        {
            CustomBootstrapperApplication = customBootstrapperApplication;

            CustomBootstrapperApplication.ExecutePackageBegin += OnExecutePackageBegin;
            CustomBootstrapperApplication.Progress += OnProgress;
            CustomBootstrapperApplication.ExecuteProgress += OnExecuteProgress;
            CustomBootstrapperApplication.ExecuteMsiMessage += OnExecuteMsiMessage;
            CustomBootstrapperApplication.CacheAcquireProgress += OnCacheAcquireProgress;
            CustomBootstrapperApplication.DetectPackageComplete += OnDetectPackageComplete;
            CustomBootstrapperApplication.Error += OnError;
            CustomBootstrapperApplication.ApplyBegin += OnApplyBegin;
            CustomBootstrapperApplication.ApplyComplete += OnApplyComplete;
            CustomBootstrapperApplication.ExecuteFilesInUse += OnExecuteFilesInUse;
            CustomBootstrapperApplication.PlanRelatedBundle += OnPlanRelatedBundle;
        }

        void OnExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            // With no subscribers, the engine event is dropped.
            if (null != ExecuteFilesInUse)
            {
                ExecuteFilesInUse(sender, e);
            }
        }

        void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            if (null != ApplyComplete)
            {
                ApplyComplete(sender, e);
            }
        }

        void OnApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            if (null != ApplyBegin)
            {
                ApplyBegin(sender, e);
            }
        }

        void OnError(object sender, ErrorEventArgs e)
        {
            if (null != Error)
            {
                Error(sender, e);
            }
        }

        void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            if (null != DetectPackageComplete)
            {
                DetectPackageComplete(sender, e);
            }
        }

        void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            if (null != ExecuteProgress)
            {
                ExecuteProgress(sender, e);
            }
        }

        void OnProgress(object sender, ProgressEventArgs e)
        {
            if (null != Progress)
            {
                Progress(sender, e);
            }
        }

        void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            if (null != ExecuteMsiMessage)
            {
                ExecuteMsiMessage(sender, e);
            }
        }

        void OnCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            if (null != CacheAcquireProgress)
            {
                CacheAcquireProgress(sender, e);
            }
        }
        void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            if (null != ExecutePackageBegin)
            {
                ExecutePackageBegin(sender, e);
            }
        }

        /// <summary>
        /// Every related bundle is planned as Absent, whatever the launch action, and no event is
        /// re-raised for it.
        /// </summary>
        void OnPlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            e.State = RequestState.Absent;
        }

        public void EnginePlan(LaunchAction action)
        {
            CustomBootstrapperApplication.Engine.Plan(action);
        }

        public void EngineApply(IntPtr hwndParent)
        {
            CustomBootstrapperApplication.Engine.Apply(hwndParent);
        }

        public void EngineQuit(int exitCode)
        {
            CustomBootstrapperApplication.Engine.Quit(exitCode);
        }

        public void Shutdown()
        {
            CustomBootstrapperApplication.ShutdownDispatcher();
        }

        public void EngineLog(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel level, string message)
        {
            CustomBootstrapperApplication.Engine.Log(level, message);
        }

        public bool EngineContainsStringVariable(string variableName)
        {
            return CustomBootstrapperApplication.Engine.StringVariables.Contains(variableName);
        }
    }
}
