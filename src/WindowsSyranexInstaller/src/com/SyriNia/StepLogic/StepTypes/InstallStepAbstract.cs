using WindowsSyranexInstaller.src.com.SyriNia.Utils;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic.StepTypes
{
    /// <summary>
    /// Base for steps that run driver setup in an elevated process. It mirrors the process's
    /// progress messages into context progress values and sends the user to DriverFailed on any
    /// failure.
    /// </summary>
    public abstract class InstallStepAbstract : StepAbstract
    {
        #region constructors and methods

        // variables for cross thread info
        private bool clientProcessFinished = false;
        /// <summary>
        /// IPC event handlers write these fields, and the polling loop in
        /// WaitForClientProcessFinished reads them.
        /// </summary>
        private InterProcessCommunication.ClientProcessFinishedEventArgs clientProcessFinishedInfo;

        // member to help with elevated process usage
        private ElevatedProcessHelper processHelper;

        /// <summary>
        /// Set when a progress message arrives and cleared once HandlePseudoUpdate has drawn up to
        /// latestPercentWhole.
        /// </summary>
        private bool progressUpdateAvailable = false;
        private int latestPercentWhole = 0;
        private int latestStepTimeInMilliseconds = 0;


        public InstallStepAbstract(StepManager manager)
            : base(manager)
        {
            // We set a value to ContextConsts.TotalInstallSize to avoid having the splash screen
            // marquee animation before starting the driver installation step.
            StepManager.Context[ContextConsts.TotalInstallSize] = "0.0";

            // in case the user went back, reset these for this next attempt
            StepManager.Context[ContextConsts.CurrentInstallProgress] = "0.0";
        }

        /**
         * uninstall/install the selected (or all) driver(s)
         * 
         * @param install true if this is an installation (vs a pure uninstallation)
         */
        protected int RunUninstallInstallProcess(bool install)
        {
            // Must run before the elevated process. The constructor leaves the total at "0.0", and
            // with that total PseudoUpdate would never advance.
            SetInitialInstallSize();

            // redirect 'setupapi.dev.log' output
            RedirectSetupApiLogOutput();

            #region Perform the elevated process...

            return RunElevatedProcess(install);

            #endregion
        }

        // There is not a really accurate way to figure out how many steps an uninstallation (from inf file) will require... so just kind of hard-coding something in
        // One day the inf files can provide a better hint, but for now just giving it a 100 steps.
        protected void SetInitialInstallSize()
        {
            // Progress is counted in units of this total, so one unit equals one percent.
            StepManager.Context[ContextConsts.TotalInstallSize] = "100.0";
        }

        /**
         * one-time method to make sure we get a chance to copy all the data in 'setupapi.dev.log' out to the bootstrapper log; this file
         * is the micro-log for the 'SetupDi...' set of methods for manipulating inf files, from .NET calls
         * 
         * do this with a file rename and move approach, but force the move on closure of the installation dialog
         */
        protected void RedirectSetupApiLogOutput()
        {
            // Renames the current log to ".old" so the setup run writes a fresh one. On closing,
            // the fresh file is copied into the bootstrapper log and deleted, and the old file is
            // restored.
            string systemRoot = Environment.ExpandEnvironmentVariables("%systemroot%");
            string setupapiLog = System.IO.Path.Combine(systemRoot, @"inf\setupapi.dev.log");

            // do the file rename
            if (System.IO.File.Exists(setupapiLog))
            {
                try
                {
                    StepManager.Logger.Log(LogLevel.TRACE, "Redirecting 'setupapi.dev.log' ...");
                    System.IO.File.Move(setupapiLog, setupapiLog + ".old");

                    // upon closure, move it to where it used to be, no questions asked
                    CustomBootstrapperApplication.Installer.FormClosing += delegate (System.Object obj, FormClosingEventArgs args)
                    {
                        if (System.IO.File.Exists(setupapiLog))
                        {
                            StepManager.Logger.Log(LogLevel.TRACE, System.IO.File.ReadAllText(setupapiLog));
                            StepManager.Logger.Log(LogLevel.TRACE, "Finished reciting 'setupapi.dev.log' ...");
                            System.IO.File.Delete(setupapiLog);
                        }
                        // This runs even when no new log was written, so the original name comes
                        // back on close.
                        System.IO.File.Move(setupapiLog + ".old", setupapiLog);
                    };
                }
                catch (Exception)
                {
                    StepManager.Logger.Log(LogLevel.TRACE, "Unable to redirect 'setupapi.dev.log'");
                }
            }
        }

        #region elevated process

        /// <summary>
        /// Returns 0 on success and 1 when launch, client result or the wait fails; both of these
        /// also call HandleDriverInstallFinished. Returns -1 when an exception is thrown. Both
        /// failure cases switch to DriverFailed.
        /// </summary>
        protected int RunElevatedProcess(Boolean install)
        {
            int result = 0;

            string uninstallOrInstall = install ? "installation" : "uninstallation";
            StepManager.Logger.Log(LogLevel.TRACE, string.Format("Launch custom process for {0}.", uninstallOrInstall));

            string selectedDriver = null;
            try
            {
                selectedDriver = CustomBootstrapperApplication.Config.GetSelectedDriver();
                if (selectedDriver == null)
                {
                    // A null selection means every driver is processed.
                    selectedDriver = "all";
                }

                // Handlers are subscribed before Install or Uninstall starts the client, so early
                // messages reach this step.
                processHelper = new ElevatedProcessHelper(StepManager.Logger);

                // Set the event listener to track the installation of the driver
                processHelper.SubscribeToProcessUpdates(this.ProgressUpdateMessageReceived);
                processHelper.SubscribeToClientFinished(this.ClientProcessFinishedMessageReceived);

                // Set up and launch the controller
                if (install)
                {
                    // A false return does not skip the wait and cleanup below.
                    if (!processHelper.Install(selectedDriver))
                    {
                        result = 1;
                        StepManager.Logger.Log(LogLevel.TRACE, "Client Installation returned false.");
                    }
                }
                else
                {
                    if (!processHelper.Uninstall(selectedDriver))
                    {
                        result = 1;
                        StepManager.Logger.Log(LogLevel.TRACE, "Client Uninstallation returned false.");
                    }
                }

                // Wait until close command has been sent from the client.
                // ... let's wait max for like 4 minutes, yyeah?!
                if (!WaitForClientProcessFinished(1000 * 60 * 4))
                {
                    // The wait above allows 4 minutes (240,000 ms).
                    result = 1;
                    StepManager.Logger.Log(LogLevel.TRACE, "Error: Client process returned false.");
                }

                // let's really make sure the client is completely done... not sure it's 100% imperative, but now is not
                // a time to take chances
                processHelper.Cleanup();

                // make sure splash screen is dismissed before putting up the next screen
                // remove splash screen at 100% after installation
                PseudoUpdate(100, 20); // ensures the "100% complete" is drawn before the splash disappears

                // Progress is driven to 100% even on failure, before the failure screen appears.
                if (result != 0)
                {
                    StepManager.Logger.Log(LogLevel.TRACE, "Something failed while running process helper!");

                    // wait for a little bit before going to the failed screen
                    Thread.Sleep(1000);
                    StepManager.ChangeStep("DriverFailed");
                }

                // finally, let's be sure and bring this window back to the front
                StepManager.HandleDriverInstallFinished(result == 0, result);
                // Runs for both success and failure, unlike the exception path below.
                return result;
            }
            catch (Exception exc)
            {
                if (StepManager.Logger != null)
                {
                    StepManager.Logger.Log(LogLevel.TRACE, "Exception Caught: " + exc.Message);
                }

                // wait for a little bit before going to the failed screen
                Thread.Sleep(1000);
                StepManager.ChangeStep("DriverFailed");
            }

            // Reached only after an exception.
            return -1;
        }

        /// <summary>
        /// Updates the installation progress in the context, which triggers refreshing of the progress bar appearance in the UI.
        /// </summary>
        /// <param name="percentWhole">The percentage of progress [0, 100]</param>
        /// <param name="stepTimeInMilliseconds">The time taken for one step (percent unit)</param>
        protected void PseudoUpdate(int percentWhole, int stepTimeInMilliseconds)
        {
            // Both values are stored as strings like "100.0" and parsed with the invariant
            // culture, so comma-decimal locales still read them.
            float totalInstallSize = float.Parse(StepManager.Context[ContextConsts.TotalInstallSize], CultureInfo.InvariantCulture);
            float currentInstallProgress = float.Parse(StepManager.Context[ContextConsts.CurrentInstallProgress], CultureInfo.InvariantCulture);
            if (totalInstallSize > 0)
            {
                Convert.ToInt32(currentInstallProgress / totalInstallSize, CultureInfo.InvariantCulture);
            }

            // Adds one unit per step time until the target percent is reached. For example, total
            // 100, current 40, target 60 and a 20 ms step give 20 units in about 400 ms. It never
            // moves backward. With a total of 0 the ratio is NaN or infinity, so the loop does not
            // run.
            while (float.Parse(StepManager.Context[ContextConsts.CurrentInstallProgress], CultureInfo.InvariantCulture) / totalInstallSize * 100 < percentWhole)
            {
                Thread.Sleep(stepTimeInMilliseconds);
                currentInstallProgress = float.Parse(StepManager.Context[ContextConsts.CurrentInstallProgress], CultureInfo.InvariantCulture);
                StepManager.Context[ContextConsts.CurrentInstallProgress] = Convert.ToString(currentInstallProgress + 1, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Polls every 100 ms and draws progress on this thread. Returns true only when the client
        /// reports success before the timeout.
        /// </summary>
        protected Boolean WaitForClientProcessFinished(int timeout = 1000 * 60 * 4)
        {
            // start up a stop watch, so after X minutes, we give up waiting
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
          
            while (stopwatch.ElapsedMilliseconds < timeout)
            {
                if (progressUpdateAvailable)
                {
                    HandlePseudoUpdate();
                }

                if (clientProcessFinished)
                {
                    if (clientProcessFinishedInfo.Succeeded)
                    {
                        return true;
                    }
                    else
                    {
                        StepManager.Logger.Log(LogLevel.TRACE, String.Format("Uninstall failed!\nCode: {0}\nMessage: {1}", clientProcessFinishedInfo.ErrorCode, clientProcessFinishedInfo.ErrorMessage));
                        return false;
                    }
                }

                // Blocks this thread for about 100 ms between polls.
                Task.Factory.StartNew(() => Thread.Sleep(100)).Wait();
            }

            StepManager.Logger.Log(LogLevel.TRACE, "Error: Timeout waiting for Client Process Completed.");
            return false;
        }

        // Send increasing percentage messages to the installation panel
        private void ProgressUpdateMessageReceived(object sender, InterProcessCommunication.ProgressUpdateEventEventArgs e)
        {
            // Send the PercentWhole to the installation panel
            latestPercentWhole = (int)e.PercentWhole;
            // The casts truncate any fractional part.
            latestStepTimeInMilliseconds = (int)e.StepTimeInMilliseconds;
            progressUpdateAvailable = true;
        }

        /// <summary>
        /// The progress-complete message is sent only after drawing has finished.
        /// </summary>
        private void HandlePseudoUpdate()
        {
            // Draw the progress UI
            this.PseudoUpdate(latestPercentWhole, latestStepTimeInMilliseconds);
            progressUpdateAvailable = false;

            // Notify the elevated uninstalling process that the UI has finished to draw the progress
            if (processHelper != null)
            {
                // Skipped when no helper has been created yet.
                processHelper.SendProgressCompleteMessage();
            }
        }

        private void ClientProcessFinishedMessageReceived(object sender, InterProcessCommunication.ClientProcessFinishedEventArgs e)
        {
            // do this here to avoid cross-thread invocation problems
            // The result is stored before the flag, so the polling loop never sees the flag without it.
            this.clientProcessFinishedInfo = e;
            this.clientProcessFinished = true;
        }

        #endregion
        #endregion
    }
}
