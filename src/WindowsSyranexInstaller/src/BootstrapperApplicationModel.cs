/*
 * Wraps a WiX Burn bootstrapper engine proxy as a model for the installer UI. The constructor
 * reads bundle variables and writes defaults for install directory, bitness, shortcuts and
 * post-install flags. It then lets command-line switches override them and subscribes to engine
 * events. Install, Update, Uninstall and Repair each plan an action and then apply it. The engine
 * callbacks keep CurrentProgress and CurrentPackage current, and while IsCanceled is true they
 * answer the engine with Result.Cancel. Most settings are read and written straight through the
 * proxy's string indexer, so they reflect the engine's variables at the moment of access.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.IO;
using System.Threading;

namespace WindowsSyranexInstaller.src
{
    public class BootstrapperApplicationModel
    {
        /// <summary>
        /// Raised from the ApplyComplete callback when its status is zero; any other status raises
        /// InstallationFailed instead.
        /// </summary>
        public event EventHandler InstallationCompleted;
        public event EventHandler InstallationCanceled;
        public event EventHandler InstallationFailed;
        /// <summary>
        /// Only the CurrentPackage and CurrentProgress setters raise this; the other properties
        /// change silently.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // properties
        public IBootstrapperApplicationProxy BootstrapperApplication { get; private set; }
        /// <summary>
        /// Supplies OS and process bitness, the Program Files paths and whether Bonjour is present.
        /// </summary>
        public WindowsServices.IEnvironmentManager InstallerHelper { get; private set; }
        /// <summary>
        /// Passed to EngineApply as the parent window; it stays zero until a caller sets it.
        /// </summary>
        public IntPtr Hwnd { get; set; }
        public bool IsBonjourInstalled { get; private set; }
        public bool IsInstalling { get; private set; }
        public bool IsCanceled { get; private set; }
        public bool IsSuspended { get; set; }
        public bool CanSpecifyAnalyticOption { get; set; }
        public string Default32BitInstallDir { get; private set; }
        public string Default64BitInstallDir { get; private set; }
        public bool Autorun { get; set; }

        // backing fields
        private string _currentPackage;
        /// <summary>
        /// Only raised by the progress handlers, never lowered, so a run's progress is monotonic.
        /// </summary>
        private int _currentProgress;
        private Version _bundleVersion;
        /// <summary>
        /// Left null when the matching bundle variable does not parse as a Version, since TryParse
        /// outputs null on failure.
        /// </summary>
        private Version _bpuPackageVersion;
        private Version _bcsPackageVersion;
        private string _bundleUpgradeCode;

        public string CurrentPackage
        {
            get => _currentPackage;
            set
            {
                _currentPackage = value;
                OnPropertyChanged();
            }
        }

        public int CurrentProgress
        {
            get => this._currentProgress;
            set
            {
                this._currentProgress = value;
                this.OnPropertyChanged("CurrentProgress");
            }
        }
        /// <summary>
        /// Parsed strictly in the constructor, so a malformed WixBundleVersion makes construction
        /// throw.
        /// </summary>
        public Version BundleVersion { get => _bundleVersion; }
        public Version BpuPackageVersion { get => _bpuPackageVersion; }
        public Version BcsPackageVersion { get => _bcsPackageVersion; }
        public string BundleUpgradeCode { get => _bundleUpgradeCode; }
        /// <summary>
        /// Read from the engine on every access rather than cached.
        /// </summary>
        public string OriginalLaunchDir { get => BootstrapperApplication["WixBundleOriginalSourceFolder"]; }
        public string OriginalLaunchFilename { get => BootstrapperApplication["WixBundleOriginalSource"]; }

        public string InstallDir
        {
            get => this.BootstrapperApplication["INSTALLDIR"];
            set => this.BootstrapperApplication["INSTALLDIR"] = value;
        }

        public bool Is64Bit
        {
            // False when the variable is absent or holds anything but exactly "true"; the setter
            // writes only "true" or "false".
            get => this.BootstrapperApplication.EngineContainsStringVariable("IS64BIT") && this.BootstrapperApplication["IS64BIT"] == "true";
            set => this.BootstrapperApplication["IS64BIT"] = (value ? "true" : "false");
        }

        public bool ShortcutStartMenu
        {
            // Only "1" counts as enabled; any other stored value reads as false.
            get => this.BootstrapperApplication["CMD_SHORTCUT_PROGRAMMENU"] == "1";
            set => this.BootstrapperApplication["CMD_SHORTCUT_PROGRAMMENU"] = (value ? "1" : "0");
        }

        /// <summary>
        /// CallerMemberName supplies the property name when the argument is omitted, as
        /// CurrentPackage does; CurrentProgress passes its name explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        //other properties that reference engine state
        public string DefaultLanguage { get => this.BootstrapperApplication["DefaultLanguage"]; }
        /// <summary>
        /// The variable holds codes joined by '+', so "en-US+de-DE" yields two entries.
        /// </summary>
        public string[] SupportedLanguages { get => this.BootstrapperApplication["SupportedLanguages"].Split(new[] { '+' }); }

        /// <summary>
        /// Process name matched by CatchAndTerminateBPUInstances.
        /// </summary>
        private const string bpuProcessName = "Syranex Print Utility";

        /// <summary>
        /// The order matters here. Bitness must be set before InstallDir is derived from it.
        /// Command-line switches are applied after the defaults so they can override them. Engine
        /// events are subscribed last, once state is ready.
        /// </summary>
        public BootstrapperApplicationModel(IBootstrapperApplicationProxy bootstrapperApplication, WindowsServices.IEnvironmentManager installerHelper, string[] commandLineArgs = null)
        {
            this.Hwnd = IntPtr.Zero;
            this.BootstrapperApplication = bootstrapperApplication;
            this.InstallerHelper = installerHelper;
            this.ShortcutStartMenu = true;

            string manufacturerInstallDir = this.BootstrapperApplication["ManufacturerInstallDir"];
            string productName = this.BootstrapperApplication["WixBundleName"];
            _bundleVersion = Version.Parse(this.BootstrapperApplication["WixBundleVersion"]);
            Version.TryParse(this.BootstrapperApplication["BPU_PackageVersion"], out _bpuPackageVersion);
            Version.TryParse(this.BootstrapperApplication["BCS_PackageVersion"], out _bcsPackageVersion);
            _bundleUpgradeCode = this.BootstrapperApplication["ThisBundleUpgradeCode"];

            // These two flags are forced to "1" on every construction; nothing else in this class
            // changes them.
            BootstrapperApplication["LAUNCH_BPU_AFTER_INSTALL"] = "1";
            BootstrapperApplication["ADD_BPU_TO_STARTUP"] = "1";
            Is64Bit = Is64BitDefault();
            InstallDir = GetDefaultInstallDirFromBit(Is64Bit, manufacturerInstallDir, productName);
            IsBonjourInstalled = InstallerHelper.IsBonjourInstalled;
            // Both defaults are computed whatever bitness was chosen, so the UI can switch between
            // them later.
            Default64BitInstallDir = GetDefaultInstallDirFromBit(true, manufacturerInstallDir, productName);
            Default32BitInstallDir = GetDefaultInstallDirFromBit(false, manufacturerInstallDir, productName);

            // With no arguments the defaults above stand.
            if (commandLineArgs != null)
            {
                this.InitializeWithCommandLine(commandLineArgs);
            }

            this.BootstrapperApplication.ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>(this.OnBootstrapperApplicationExecutePackageBegin);
            this.BootstrapperApplication.Progress += new EventHandler<ProgressEventArgs>(this.OnBootstrapperApplicationProgress);
            this.BootstrapperApplication.ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>(this.OnBootstrapperApplicationExecuteProgress);
            this.BootstrapperApplication.ExecuteMsiMessage += new EventHandler<ExecuteMsiMessageEventArgs>(this.OnBootstrapperApplicationExecuteMsiMessage);
            this.BootstrapperApplication.CacheAcquireProgress += new EventHandler<CacheAcquireProgressEventArgs>(this.OnBootstrapperApplicationCacheAcquireProgress);
            this.BootstrapperApplication.Error += new EventHandler<Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs>(this.OnBootstrapperApplicationError);
            this.BootstrapperApplication.ApplyBegin += new EventHandler<ApplyBeginEventArgs>(this.OnBootstrapperApplicationApplyBegin);
            this.BootstrapperApplication.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(this.OnBootstrapperApplicationApplyComplete);
            this.BootstrapperApplication.ExecuteFilesInUse += new EventHandler<ExecuteFilesInUseEventArgs>(this.OnBootstrapperApplicationExecuteFilesInUse);

        }

        //public methods that perform operations on the bundle - install, uninstall, and update
        public void Install()
        {
            // Planning must precede applying; the engine raises ApplyBegin and ApplyComplete
            // around the apply.
            this.BootstrapperApplication.EnginePlan(LaunchAction.Install);
            this.BootstrapperApplication.EngineApply(this.Hwnd);
        }

        public void Uninstall()
        {
            this.BootstrapperApplication.EnginePlan(LaunchAction.Uninstall);
            this.BootstrapperApplication.EngineApply(this.Hwnd);
            
        }
        /// <summary>
        /// Plans the same Install action as Install.
        /// </summary>
        public void Update()
        {
            this.BootstrapperApplication.EnginePlan(LaunchAction.Install);
            this.BootstrapperApplication.EngineApply(this.Hwnd);
        }

        public void Repair()
        {
            this.BootstrapperApplication.EnginePlan(LaunchAction.Repair);
            this.BootstrapperApplication.EngineApply(this.Hwnd);
        }

        /// <summary>
        /// Passes exit code 0 to the engine before shutting the proxy down.
        /// </summary>
        public void Exit()
        {
            this.BootstrapperApplication.EngineQuit(0);
            this.BootstrapperApplication.Shutdown();
        }

        public void Launch(bool forceRestart = false)
        {
            //No launch action for BPU.
        }

        /// <summary>
        /// The default follows the operating system, not the bitness of the running process.
        /// </summary>
        public bool Is64BitDefault()
        {
            return InstallerHelper.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Picks the Program Files root from the requested bitness and the process bitness. A
        /// 64-bit request from a 64-bit process uses ProgramFilesPath as is. A 64-bit request from
        /// a 32-bit process strips " (x86)" from ProgramFilesPath, so a root ending in "Program
        /// Files (x86)" becomes one ending in "Program Files". Every 32-bit request uses
        /// ProgramFilesX86Path. The manufacturer and product folders are then appended.
        /// </summary>
        public string GetDefaultInstallDirFromBit(bool is64Bit, string manufacturer, string productName)
        {
            string programFilesPath;

            if (is64Bit && InstallerHelper.Is64BitProcess) //64 installer on a 64 OS, return x64 directory
            {
                programFilesPath = InstallerHelper.ProgramFilesPath;
            }
            else if (is64Bit && !InstallerHelper.Is64BitProcess) //32 installer on a 64 OS, return x64 directory that the installer could find
            {
                programFilesPath = InstallerHelper.ProgramFilesPath.Replace(" (x86)", "");
            }
            else //32 installer on 32 OS, 64 installer on 32 OS, return x86 directory
            {
                programFilesPath = InstallerHelper.ProgramFilesX86Path;
            }

            return Path.Combine(programFilesPath, manufacturer, productName);
        }

        public void CatchAndTerminateBPUInstances()
        {
            var currentProcess = Process.GetCurrentProcess();
            // The current process id is excluded so the installer never kills itself if it shares
            // the name; ToList takes the matches before any are killed.
            foreach (var process in Process.GetProcessesByName(bpuProcessName).Where((p => p.Id != currentProcess.Id)).ToList())
                process.Kill();
        }

        protected virtual void OnInstallationCompleted(EventArgs e)
        {
            EventHandler handler = this.InstallationCompleted;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnInstallationCanceled(EventArgs e)
        {
            EventHandler handler = this.InstallationCanceled;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Writes an error line to the engine log before notifying subscribers. For
        /// ApplyCompleteEventArgs it appends the result and the status in hex, so a status of 1603
        /// is logged as 0x643.
        /// </summary>
        protected virtual void OnInstallationFailed(EventArgs e)
        {
            var statusMsg = string.Empty;
            var msg = "OnInstallationFailed: Installation completed with failure.";
            // Any other EventArgs gets only the base message.
            if (e is ApplyCompleteEventArgs args)
            {
                var statusCode = $"0x{args.Status:X}";
                statusMsg = msg + "Result: " + args.Result + " Status code: " + statusCode;
            }
            else
            {
                statusMsg = msg;
            }
            this.BootstrapperApplication.EngineLog(LogLevel.Error, statusMsg);
            EventHandler handler = this.InstallationFailed;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Switches are matched case-insensitively by prefix and handled in argument order. Each
        /// argument is wrapped in its own try, so an exception in one switch is swallowed and the
        /// rest are still read. Because /BIT recomputes InstallDir, a /BIT given after a /DIR
        /// replaces that directory, while /DIR after /BIT keeps it.
        /// </summary>
        private void InitializeWithCommandLine(string[] commandLineArgs)
        {
            foreach (string arg in commandLineArgs)
            {
                try
                {
                    if (arg.ToUpper().StartsWith("/BIT"))
                    {
                        // Takes the text after the last colon; only X64 and X86 (any case) change
                        // anything, other values are ignored.
                        string bit = arg.Split(':').Last().ToUpper();
                        var manufacturerInstallDir = this.BootstrapperApplication["ManufacturerInstallDir"];
                        var productName = this.BootstrapperApplication["WixBundleName"];

                        if (bit == "X64")
                        {
                            Is64Bit = true;
                            InstallDir = GetDefaultInstallDirFromBit(Is64Bit, manufacturerInstallDir, productName);
                        }
                        if (bit == "X86")
                        {
                            Is64Bit = false;
                            InstallDir = GetDefaultInstallDirFromBit(Is64Bit, manufacturerInstallDir, productName);
                        }
                    }
                    if (arg.ToUpper().StartsWith("/DIR"))
                    {
                        // Splits at the first colon so a drive colon survives: /DIR:"C:\A B" gives
                        // C:\A B once the quotes are stripped.
                        int pos = arg.IndexOf(":", StringComparison.InvariantCulture);
                        string value = arg.Substring(pos + 1, arg.Length - pos - 1).Replace("\"", "").Replace("'", "");
                        InstallDir = value;
                    }
                    // Any argument starting with /AUTORUN sets the flag, whatever follows the
                    // prefix.
                    if (arg.ToUpper().StartsWith("/AUTORUN"))
                    {
                        Autorun = true;
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// IsInstalling is true only between ApplyBegin and ApplyComplete.
        /// </summary>
        private void OnBootstrapperApplicationApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            this.IsInstalling = true;
        }
        private void OnBootstrapperApplicationApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            this.IsInstalling = false;
            // A zero status means success; the failure path receives the full args so it can log
            // result and status.
            if (e.Status == 0) { this.OnInstallationCompleted(EventArgs.Empty); } else { this.OnInstallationFailed(e); }
        }
        private void OnBootstrapperApplicationError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e) { }

        /// <summary>
        /// The engine's overall percentage may raise CurrentProgress but never lowers it.
        /// </summary>
        private void OnBootstrapperApplicationProgress(object sender, ProgressEventArgs e)
        {
            // Overall and per-package percentages both feed this one value, so only a higher value
            // wins; at 40, a report of 25 is ignored.
            if (this.CurrentProgress < e.OverallPercentage)
                this.CurrentProgress = e.OverallPercentage;

            // The engine reads Result back after the handler returns, so setting Cancel here asks
            // it to stop.
            e.Result = this.IsCanceled ? Result.Cancel : Result.Ok;

            this.BootstrapperApplication.EngineLog(LogLevel.Standard, string.Format("OnBootstrapperApplicationProgress: OverallPercentage: {0} ProgressPercentage: {1} Result: {2}", e.OverallPercentage, e.ProgressPercentage, e.Result));
        }

        /// <summary>
        /// Uses the per-package percentage, so the same only-increase rule applies to it.
        /// </summary>
        private void OnBootstrapperApplicationExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            if (this.CurrentProgress < e.ProgressPercentage)
                this.CurrentProgress = e.ProgressPercentage;

            e.Result = this.IsCanceled ? Result.Cancel : Result.Ok;

        }

        /// <summary>
        /// Also reports cancellation back, then logs the MSI message with its type and package.
        /// </summary>
        private void OnBootstrapperApplicationExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            e.Result = this.IsCanceled ? Result.Cancel : Result.Ok;
            this.BootstrapperApplication.EngineLog(LogLevel.Standard, string.Format("OnBootstrapperApplicationExecuteMsiMessage: Message: {0} MessageType: {1} PackageId: {2} Result: {3}", e.Message, e.MessageType, e.PackageId, e.Result));
        }

        /// <summary>
        /// Cancellation is also checked while the engine acquires packages into its cache.
        /// </summary>
        private void OnBootstrapperApplicationCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            e.Result = this.IsCanceled ? Result.Cancel : Result.Ok;
            this.BootstrapperApplication.EngineLog(LogLevel.Standard, string.Format("OnBootstrapperApplicationCacheAcquireProgress: OverallPercentage: {0} Result: {1}", e.OverallPercentage, e.Result));
        }

        private void OnBootstrapperApplicationExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            // Looks up a localized display name keyed by the package id in the current UI culture;
            // a missing resource gives null.
            this.CurrentPackage =Properties.Resources.ResourceManager.GetString(e.PackageId, Thread.CurrentThread.CurrentUICulture);
        }

        private void OnBootstrapperApplicationExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            // Every files-in-use notification is answered with Cancel, without prompting.
            e.Result = Result.Cancel;
        }
    }
}
