using com.Microsoft.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using InterProcessCommunication;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;

namespace WindowsSyranexInstaller.src.com.SyriNia.Utils
{
    /// <summary>
    /// Runs DriverInstallElevatedProcess.exe elevated and takes its progress, finish and analytics
    /// messages over the IPC server. Its log files are merged into the bundle log. Each Install,
    /// Uninstall or RunDiagnostic replaces elevatedProcess, so Cleanup waits only for the most
    /// recent process.
    /// </summary>
    class ElevatedProcessHelper
    {
        IpcServer ipcServer = null;
        ILogger logger = null;

        Process elevatedProcess = null;
        bool progressUpdatePending = false;

        const string defaultElevatedProcessLogName = "SyranexCustomElevatedProcessLog.txt";
        const string defaultDriverInstallLibLogName = "DriverInstallLib.log";

        bool RunProcess()
        {
            // If the elevation prompt is declined, Start throws and the pipe below is never
            // opened. The unstarted process is dropped so that Cleanup does not ask it for its exit.
            try { elevatedProcess.Start(); } catch { elevatedProcess = null; throw; }
            logger?.Log(LogLevel.Analytic, string.Format("Running Exe: [{0}] [{1}]", elevatedProcess.StartInfo.WorkingDirectory, elevatedProcess.StartInfo.FileName));
            logger?.Log(LogLevel.Analytic, string.Format("With args: [{0}]", elevatedProcess.StartInfo.Arguments));

            // The pipe is opened only after the process has started. The name has to match the one
            // the elevated process connects to.
            ipcServer?.StartIpcServer("InstallPipe");

           // This is always true. A failure to launch surfaces as an exception from Start, not as
           // false.
           return true;
        }

        public bool Install(string targetPrinterDriver)
        {
            elevatedProcess?.Close();
            elevatedProcess = CreateElevatedProcess(true, targetPrinterDriver);

            return RunProcess();
        }

        public bool Uninstall(string targetPrinterDriver)
        {
            elevatedProcess?.Close();
            elevatedProcess = CreateElevatedProcess(false, targetPrinterDriver);

            return RunProcess();
        }

        public bool RunDiagnostic()
        {
            elevatedProcess?.Close();
            elevatedProcess = CreateElevatedDiagnosticProcess();

            return RunProcess();
        }

        public void SubscribeToProcessUpdates(InterProcessCommunication.ProgressUpdateEventHandler eventHandler)
        {
            if (ipcServer != null)
            {
                ipcServer.ProgressUpdate += eventHandler;
            }
        }

        public void SubscribeToClientFinished(InterProcessCommunication.ClientProcessFinishedEventHandler eventHandler)
        {
            if (ipcServer != null)
            {
                ipcServer.ClientProcessFinished += eventHandler;
            }
        }

        public void SubscribeToAnalyticUpdates(InterProcessCommunication.AnalyticsUpdateEventHandler eventHandler)
        {
            if (ipcServer != null)
            {
                ipcServer.AnalyticsUpdate += eventHandler;
            }
        }

        public ElevatedProcessHelper(ILogger logger)
        {
            this.logger = logger;

            ipcServer = new IpcServer(this.logger);
            ipcServer.ProgressUpdate += ProgressUpdateHandler;
            ipcServer.ClientProcessFinished += ClientFinishedHandler;
            ipcServer.AnalyticsUpdate += AnalyticsUpdateHandler;
        }

        /// <summary>
        /// If Cleanup was never called, it runs here too. It nulls ipcServer and elevatedProcess,
        /// so a second run skips those steps.
        /// </summary>
        ~ElevatedProcessHelper()
        {
            Cleanup();
        }

        /// <summary>
        /// Cleanup closes down the ipcServer and the elevatedProcess to make sure we don't leave
        /// them around anywhere.  It should be called when you are finished using ElevatedProcessHelper
        /// </summary>
        public void Cleanup()
        {
            ipcServer?.CloseIpcServer();
            ipcServer = null;

            //We want to wait until the Elevated Process has exited before returning here.  If we don't,
            //files used by the process may be deleted out from under it which will cause the process to encounter errors and fail.
            if (elevatedProcess != null)
            {
                if (!elevatedProcess.HasExited)
                {
                    elevatedProcess.WaitForExit();
                }

                // ExitCode throws unless the process has exited, hence the second check.
                if (elevatedProcess.HasExited)
                {
                    logger?.Log(LogLevel.Analytic, string.Format("Exit Code: {0}", elevatedProcess.ExitCode));
                    elevatedProcess.Close();
                }

                elevatedProcess = null;
            }

            // These default temp locations are checked whether or not ClientFinished reported a
            // log. A file already merged there was deleted by TransferLogFile and is not found
            // again.
            string potentialClientLogFile = Path.Combine(Path.GetTempPath(), defaultElevatedProcessLogName);
            string potentialDriverInstallLibLogFile = Path.Combine(Path.GetTempPath(), defaultDriverInstallLibLogName);

            if (File.Exists(potentialClientLogFile))
            {
                logger?.Log(LogLevel.Analytic, "Client Process Log File found at default location: " + potentialClientLogFile);
                TransferLogFile(potentialClientLogFile, "Client");
            }

            if (File.Exists(potentialDriverInstallLibLogFile))
            {
                TransferLogFile(potentialDriverInstallLibLogFile, "DriverInstallLib");
            }
        }

        public Process CreateElevatedProcess(bool install, string targetDriver)
        {
            Process process = new Process();
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.WorkingDirectory = CustomBootstrapperApplication.proxy.GetExecutablePath();
            process.StartInfo.FileName = Path.Combine(CustomBootstrapperApplication.proxy.GetExecutablePath(), "DriverInstallElevatedProcess.exe");

            if (install)
            {
                // Example: targetDriver "A B" gives: -install "-driver=A B". The quotes keep a name
                // with spaces in one argument.
                process.StartInfo.Arguments = string.Format("-install \"-driver={0}\"", targetDriver);
            }
            else
            {
                process.StartInfo.Arguments = string.Format("-uninstall \"-driver={0}\"", targetDriver);
            }

            // "runas" only triggers the elevation prompt because UseShellExecute is true. Shell
            // execution also rules out redirecting the child's output, so results come back over
            // the pipe and through log files.
            process.StartInfo.Verb = "runas";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;


            return process;
        }

        public Process CreateElevatedDiagnosticProcess()
        {
            return new Process
            {
                StartInfo =
                {
                    UseShellExecute = true,
                    WorkingDirectory = CustomBootstrapperApplication.proxy.GetExecutablePath(),
                    FileName = Path.Combine(CustomBootstrapperApplication.proxy.GetExecutablePath(), "DriverInstallElevatedProcess.exe"),
                    Arguments = "-diagnostic",
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };
        }

        /// <summary>
        /// The acknowledgement is sent only if a ProgressUpdate arrived since the last one. The
        /// flag is cleared before sending, so repeated calls send once.
        /// </summary>
        public void SendProgressCompleteMessage()
        {
            if (ipcServer != null && progressUpdatePending == true)
            {
                progressUpdatePending = false;
                ipcServer.SendProgressUpdateComplete();
            }
        }

        /// <summary>
        /// This only records that an update is waiting. The reply is sent from
        /// SendProgressCompleteMessage.
        /// </summary>
        void ProgressUpdateHandler(object sender, ProgressUpdateEventEventArgs e)
        {
            progressUpdatePending = true;
        }

        void ClientFinishedHandler(object sender, ClientProcessFinishedEventArgs e)
        {
            if (e.LogFileProduced && File.Exists(e.LogFileName))
            {
                logger?.Log(LogLevel.Analytic, "Client Process Log File found at location: " + e.LogFileName);
                TransferLogFile(e.LogFileName, "Client");
            }
        }

        void AnalyticsUpdateHandler(object sender, AnalyticsUpdateEventArgs e)
        {
            CustomBootstrapperApplication.Analytics?.SendStatistic(e.EventName, e.EventValue);
        }

        /// <summary>
        /// TransferLogFile moves the contents of one log file into the bundle log while
        /// deleting the file that had been storing the logs.  The logPrefix argument will
        /// be added in each line so that we know which subprogram produced the log line and the timeout
        /// argument is the number of milliseconds that we will wait for the other log file to become available for deletion
        /// </summary>
        /// <param name="otherLogFile">The fully qualified path to the log file to merge and then destroy</param>
        /// <param name="logPrefix">A simple string that will prefix each merged log statement</param>
        /// <param name="timeout">The number of milliseconds to wait for the other process to release its file lock and allow deletion</param>
        bool TransferLogFile(string otherLogFile, string logPrefix, int timeout=10000)
        {
            // Opens the file with FileShare.None, so it fails with IOException while the other
            // process still holds it. Retries every 10 ms until timeout; the default 10000 allows
            // about 1000 attempts. It returns false, leaving the file in place, if the file is
            // missing or never becomes free.
            if (File.Exists(otherLogFile))
            {
                int elapsedTime = 0;
                int pollTime = 10;

                while (elapsedTime < timeout)
                {
                    try
                    {
                        // DeleteOnClose deletes the file as the read closes it, so a delete that
                        // fails cannot send the loop round to read and relog it again.
                        using (FileStream fs = new FileStream(otherLogFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose))
                        {
                            logger?.Log(LogLevel.Analytic, string.Format("Transcript of {0} Process Log: ", logPrefix));

                            using (StreamReader sr = new StreamReader(fs))
                            {
                                while (sr.Peek() != -1)
                                {
                                    string line = sr.ReadLine();

                                    //This approach assumes that we might need to embed an arbitrary number of these logs and will have unique
                                    //log levels so they shouldn't be extracted out into the enclosing bundle log file.
                                    //It also assumes the format of Date Time [LogLevel] <Log Line>
                                    foreach (LogLevel level in Enum.GetValues(typeof(LogLevel)))
                                    {
                                        // A line is re-logged once for every level tag it
                                        // contains. Lines carrying no [Level] tag are not copied
                                        // at all.
                                        if (line.Contains(string.Format("[{0}]", level.ToString())))
                                        {
                                            //Get rid of everything up to the log message itself
                                            int tagLength = level.ToString().Length;
                                            tagLength += 2; //Pads for the brackets

                                            // The +2 skips the closing bracket and the following
                                            // space. Example: "12:00 [Error] Disk full" gives
                                            // IndexOf("Error") = 7, and 7 + 5 + 2 = 14 yields
                                            // "Disk full".
                                            string strippedLine = line.Substring(line.IndexOf(level.ToString()) + tagLength);

                                            logger?.Log(level, string.Format("[{0}] {1}", logPrefix, strippedLine));
                                        }
                                    }
                                }
                            }
                        }

                        //Normal exit case where we are able to read the entire contents of the log file and close it out.
                        //Closing it above has deleted the file, since it's served its purpose.
                        return true;
                    }
                    catch (IOException)
                    {
                        //Give it a chance to finish up with the log file.
                        Thread.Sleep(pollTime);
                        elapsedTime += pollTime;
                    }
                }

                return false;
            }

            return false;
        }
    }
}
