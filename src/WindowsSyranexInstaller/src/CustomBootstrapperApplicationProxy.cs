/*
 * Wraps the custom bootstrapper application for the rest of the installer. It reads and writes the
 * engine's string variables, re-raises a fixed set of engine events as its own events, and passes
 * plan, apply, quit and log calls through to the engine. The constructor subscribes to the
 * application's events once, so this proxy raises nothing for events that fire before it is built.
 * Every forwarded event keeps the original sender and arguments. Related bundles have no public
 * event; the proxy answers them itself by planning each one as absent.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Runtime.CompilerServices;

namespace WindowsSyranexInstaller.src
{
    class CustomBootstrapperApplicationProxy : IBootstrapperApplicationProxy
    {
        /// <summary>
        /// The application every member reaches the engine through. It is set only by the
        /// constructor.
        /// </summary>
        private CustomBootstrapperApplication CustomBootstrapperApplication { get; set; }

        /// <summary>
        /// The getter returns null for a variable the engine does not hold, instead of looking up a
        /// missing name. The setter writes straight to the engine's variable of that name.
        /// </summary>
        public string this[string name]
        {
            get
            {
                if (!CustomBootstrapperApplication.Engine.StringVariables.Contains(name))
                {
                    return null;
                }
                return CustomBootstrapperApplication.Engine.StringVariables[name];
            }
            set
            {
                CustomBootstrapperApplication.Engine.StringVariables[name] = value;
            }
        }


        /// <summary>
        /// Public counterparts of the engine events. Each is raised only by its matching On handler
        /// below.
        /// </summary>
        public event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
        public event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage;
        public event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress;
        public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
        public event EventHandler<Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs> Error;
        public event EventHandler<ApplyBeginEventArgs> ApplyBegin;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
        public event EventHandler<ExecuteFilesInUseEventArgs> ExecuteFilesInUse;

        public CustomBootstrapperApplicationProxy(CustomBootstrapperApplication customBootstrapperApplication)
        {
            CustomBootstrapperApplication = customBootstrapperApplication;

            // The handlers are never detached, so the application's delegates keep this proxy
            // reachable for as long as the application itself is reachable.
            CustomBootstrapperApplication.ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>(OnExecutePackageBegin);

            CustomBootstrapperApplication.Progress += new EventHandler<ProgressEventArgs>(OnProgress);
            CustomBootstrapperApplication.ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>(OnExecuteProgress);
            CustomBootstrapperApplication.ExecuteMsiMessage += new EventHandler<ExecuteMsiMessageEventArgs>(OnExecuteMsiMessage);
            CustomBootstrapperApplication.CacheAcquireProgress += new EventHandler<CacheAcquireProgressEventArgs>(OnCacheAcquireProgress);

            CustomBootstrapperApplication.DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>(OnDetectPackageComplete);
            CustomBootstrapperApplication.Error += new EventHandler<Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs>(OnError);

            CustomBootstrapperApplication.ApplyBegin += new EventHandler<ApplyBeginEventArgs>(OnApplyBegin);
            CustomBootstrapperApplication.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(OnApplyComplete);

            CustomBootstrapperApplication.ExecuteFilesInUse += new EventHandler<ExecuteFilesInUseEventArgs>(OnExecuteFilesInUse);

            // This is the only subscription without a public event; OnPlanRelatedBundle answers it
            // directly.
            CustomBootstrapperApplication.PlanRelatedBundle += OnPlanRelatedBundle;
        }



        /// <summary>
        /// Each On handler copies its event into a local before the null check, so the check and
        /// the call see the same delegate even if a subscriber is removed in between. With no
        /// subscribers the engine event is simply dropped.
        /// </summary>
        private void OnExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            EventHandler<ExecuteFilesInUseEventArgs> eventHandler = ExecuteFilesInUse;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            EventHandler<ApplyCompleteEventArgs> eventHandler = ApplyComplete;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        private void OnApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            EventHandler<ApplyBeginEventArgs> eventHandler = ApplyBegin;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }
        private void OnError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            EventHandler<Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs> eventHandler = Error;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            EventHandler<DetectPackageCompleteEventArgs> eventHandler = DetectPackageComplete;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            EventHandler<ExecuteProgressEventArgs> eventHandler = ExecuteProgress;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        private void OnProgress(object sender, ProgressEventArgs e)
        {
            EventHandler<ProgressEventArgs> eventHandler = Progress;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        private void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            EventHandler<ExecuteMsiMessageEventArgs> eventHandler = ExecuteMsiMessage;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        private void OnCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            EventHandler<CacheAcquireProgressEventArgs> eventHandler = CacheAcquireProgress;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        private void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            EventHandler<ExecutePackageBeginEventArgs> eventHandler = ExecutePackageBegin;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        /// <summary>
        /// Overrides the engine's proposed state, so every related bundle is planned as
        /// RequestState.Absent.
        /// </summary>
        private void OnPlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            e.State = RequestState.Absent;
        }
        /// <summary>
        /// Plan only decides what the engine will do; nothing runs until EngineApply calls Apply,
        /// so callers plan first and apply afterwards.
        /// </summary>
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
        /// <summary>
        /// Stops the application's dispatcher; unlike the members around it, this does not call the
        /// engine.
        /// </summary>
        public void Shutdown()
        {
            CustomBootstrapperApplication.ShutdownDispatcher();
        }

        public void EngineLog(LogLevel level, string message)
        {
            CustomBootstrapperApplication.Engine.Log(level, message);
        }

        /// <summary>
        /// Does the same lookup as the indexer's getter, for callers that only need to know whether
        /// the variable exists.
        /// </summary>
        public bool EngineContainsStringVariable(string variableName)
        {
            return CustomBootstrapperApplication.Engine.StringVariables.Contains(variableName);
        }


    }
}
