/*
 * Abstracts the WiX Burn bootstrapper application behind an interface. It exposes an indexer over
 * engine variables, the engine events the installer subscribes to, and calls to plan, apply, log
 * and quit. InstallationType names the kinds of operation a run can perform.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;

namespace WindowsSyranexInstaller.src
{
    public interface IBootstrapperApplicationProxy
    {
        // Engine
        string this[string name] { get; set; }
        event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
        event EventHandler<ProgressEventArgs> Progress;
        event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
        event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage;
        event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress;
        event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
        event EventHandler<ErrorEventArgs> Error;
        event EventHandler<ApplyBeginEventArgs> ApplyBegin;
        event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
        /// <summary>
        /// Raised when files a package needs are held open by other processes.
        /// </summary>
        event EventHandler<ExecuteFilesInUseEventArgs> ExecuteFilesInUse;

        // functions
        void EnginePlan(LaunchAction action);
        /// <summary>
        /// Burn applies only an already planned action, so EnginePlan must be called first.
        /// </summary>
        void EngineApply(IntPtr hwndParent);
        void EngineQuit(int exitCode);
        void EngineLog(LogLevel level, string message);
        bool EngineContainsStringVariable(string variableName);
        void Shutdown();

    }

    public enum InstallationType
    {
        Install,
        Update,
        Uninstall,
        Repair,
        NotNeeded,
    }
}
