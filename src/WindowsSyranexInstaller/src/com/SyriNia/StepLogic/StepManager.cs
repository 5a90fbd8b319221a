/*
 * Drives the wizard from one step to the next. ChangeStep stops the current step and may redirect
 * to an error screen based on its exit status. It then builds the next step through StepFactory,
 * fills that step's panel with navigation buttons and progress, shows it and runs it. The step
 * stack and the context dictionary are static, so every StepManager and every step shares them,
 * and StepContext reaches back here through SearchContext. HandleDriverInstallFinished relays a
 * driver result to DriverInstallFinished subscribers.
 */
using System.Collections.Generic;

using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic
{
    /// <summary>
    /// Step Ids that ChangeStep uses in place of the requested one when the outgoing step stops
    /// with an error status; the flow file needs Steps with these Ids.
    /// </summary>
    public class ErrorScreenIds
    {
        public const string CableDetected = "CableDetected";
        public const string DriverFailed = "DriverFailed";
        public const string ConnectionWarning = "ConnectionWarning";
    }

    public class StepManager
    {
        // Properties ---------------------------------
        public static Stack<StepAbstract> StepStack { get; protected set; } = new Stack<StepAbstract>();
        /// <summary>
        /// Static and created once, so values written by any step or by the factory stay visible to
        /// every later step.
        /// </summary>
        public static StepContext<string, string> Context { get; protected set; } = new StepContext<string, string>();

        public ILogger Logger { get; protected set; }
        public StepFactory StepFactory { get; protected set; }
        // END properties ----------------------------

        // Events ------------------------------
        public event DriverInstallFinishedEventHandler DriverInstallFinished;
        // END events ---------------------------

        public BootstrapperApplicationModel BootstrapperModel { get; protected set; }

        public StepManager(string filename, ILogger logger, BootstrapperApplicationModel bootstrapperModel)
        {
            StepFactory = new StepFactory(filename, logger);
            Logger = logger;
            BootstrapperModel = bootstrapperModel;
        }
        public static string SearchContext(string key)
        {
            // Returns null for an absent key, which callers treat as "not set".
            string value = null;

            if (Context.ContainsKey(key))
                value = Context[key];

            return value;
        }
        public static void SetContext(string key, string value)
        {
            Context[key] = value;
        }
        public void CloseInstaller()
        {
            // Peek throws InvalidOperationException when no step has been pushed yet.
            StepStack.Peek().OnStop();
            CustomBootstrapperApplication.Installer.Close();
        }
        public void RefreshStep()
        {
            if (StepStack.Count > 0)
            {
                // Rebuilds the step from the same Id and pushes it above the old instance, without
                // calling the old one's OnStop or sending a page view; the flow file's Context
                // entries for that step are written again.
                StepAbstract oldStep = StepStack.Peek();
                // The old instance stops listening: otherwise every refresh would add one more
                // listener that refreshes again on the next change.
                Context.Unsubscribe(oldStep);
                StepAbstract newStep = StepFactory.CreateNewStepById(oldStep.Id);
                StepStack.Push(newStep);
                var newPanel = newStep.GetPanel();
                newPanel.InitGUI();
                // Dequeuing empties the step's queue, so its buttons end up on one panel only.
                while (newStep.NavigationButtons.Count > 0)
                {
                    NavigationButton navButton = newStep.NavigationButtons.Dequeue();
                    newPanel.AddNavButton(navButton, true);
                }

                newPanel.SetStepProgressBar(newStep.StepProgress);
                newPanel.InitControls();
                CustomBootstrapperApplication.Installer.DisplayPanel(newPanel);
                StepStack.Peek().OnRun();
            }
        }
        public void ChangeStep(string stepId)
        {
            // The lock makes concurrent ChangeStep calls on this manager run one after another, so
            // stopping, building and displaying never interleave.
            lock (this)
            {
                if (StepStack.Count > 0)
                {
                    // The outgoing step's OnStop runs first and its int result is read as a
                    // StepExitStatus. For example, DRIVER_ERROR replaces whatever stepId was asked
                    // for with "DriverFailed", while OK and unlisted values keep it.
                    StepExitStatus exitStatus = (StepExitStatus)StepStack.Peek().OnStop();
                    switch (exitStatus)
                    {
                        case StepExitStatus.OK:
                            break;
                        case StepExitStatus.CABLE_ERROR:
                            stepId = ErrorScreenIds.CableDetected;
                            break;
                        case StepExitStatus.DRIVER_ERROR:
                            stepId = ErrorScreenIds.DriverFailed;
                            break;
                        case StepExitStatus.CONNECTION_ERROR:
                            stepId = ErrorScreenIds.ConnectionWarning;
                            break;
                        default:
                            break;
                    }
                }

                // stepId must match a Step Id in the flow; otherwise CreateNewStepById returns
                // null and GetPanel below throws.
                StepAbstract newStep = StepFactory.CreateNewStepById(stepId);
                StepStack.Push(newStep);
                var newPanel = newStep.GetPanel();
                newPanel.InitGUI();
                while (newStep.NavigationButtons.Count > 0)
                {
                    NavigationButton navButton = newStep.NavigationButtons.Dequeue();
                    newPanel.AddNavButton(navButton, true);
                }
                newPanel.SetStepProgressBar(newStep.StepProgress);
                newPanel.InitControls();

                CustomBootstrapperApplication.Installer.DisplayPanel(newPanel);
                CustomBootstrapperApplication.Analytics.SendPageView(newStep.Id);
                // Logs the Id actually shown, which after a redirect is the error screen's Id.
                CustomBootstrapperApplication.Installer.mLogger.Log(LogLevel.DEBUG_INFO, $"Running Step {stepId} ...");
                // OnRun is called last, once the new panel is displayed.
                StepStack.Peek().OnRun();
            }
        }
        public StepAbstract GetCurrentStep()
        {
            // Peek throws when the stack is empty, as before the first ChangeStep.
            return StepStack.Peek();
        }
        public void HandleDriverInstallFinished(bool success, int errorCode)
        {
            DriverInstallFinishedEventArgs e = new DriverInstallFinishedEventArgs(success, errorCode);
            // Copying the delegate first means the null check and the call see the same subscriber
            // list even if a handler is removed in between.
            DriverInstallFinishedEventHandler handler = DriverInstallFinished;
            handler?.Invoke(this, e);
        }
    }
}
