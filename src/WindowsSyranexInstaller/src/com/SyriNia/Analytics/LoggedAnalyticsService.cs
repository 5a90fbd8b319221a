/*
 * Writes each analytics call as one tab-separated line in a log file, one file per printer model,
 * under the program data path returned by AnalyticsProxy, so the events can be replayed later.
 * Exception calls become ordinary events named "Exception".
 * InstallerAnalytics.UploadLoggedAnalytics parses this same line format, so the writer and that
 * parser must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using WindowsServices;

namespace WindowsSyranexInstaller.src.com.SyriNia.Analytics
{
    // Caching Analytics Service. Converts analytics calls into a text file that can be uploaded later.
    class LoggedAnalyticsService : IAnalyticsService
    {
        public string ClientId { get; set; }
        public string CommonPath { get { return commonPath; } }
        private string commonPath;
        private string logFilePathTemplate;
        private string clientIdFilePath;
        private string printerModel;

        public LoggedAnalyticsService(string printerModel)
        {
            this.printerModel = printerModel;
            commonPath = WindowsServices.AnalyticsProxy.GetNextGenProgramDataPath();
            // GetLogFilePath fills {0} with the printer model, so "Unknown" gives
            // <common>\Unknown\InstallLog.txt. Changing the model switches to a different file.
            logFilePathTemplate = Path.Combine(commonPath, "{0}\\InstallLog.txt");
            clientIdFilePath = Path.Combine(CommonPath, AnalyticsProxy.GuidFileName);
        }

        public void TrackEvent(string action, string value, Dictionary<string, string> parameters)
        {
            string logFilePath = GetLogFilePath();
            FileStream file = null;
            if (File.Exists(logFilePath))
            {
                try
                {
                    // If the existing log cannot be opened, the event is dropped without any
                    // error.
                    file = File.Open(logFilePath, FileMode.Append);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Create Directory
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
                // Errors while creating the directory or the file are not caught and reach the
                // caller.
                file = File.Open(logFilePath, FileMode.Create);
                AnalyticsProxy.AddUserToFilePermissions(logFilePath);
            }

            if (file != null)
            {
                // Example: action "pageView", value "Welcome" and parameters {a: 1, b: 2} write
                // "EventName:\tpageView\tValue:\tWelcome\ta=1&b=2\n"; with no parameters the line
                // ends in a tab.
                string fileEntry = $"EventName:\t{action}\tValue:\t{value}\t";
                foreach (string parameterKey in parameters.Keys)
                {
                    fileEntry += $"{parameterKey}={parameters[parameterKey]}&";
                }
                // Replace Last Ampersand with newline.
                fileEntry = fileEntry.TrimEnd('&');
                fileEntry += '\n';
                var fileBytes = Encoding.UTF8.GetBytes(fileEntry);
                file.Write(fileBytes, 0, fileBytes.Length);
                file.Close();
            }
        }

        public void TrackException(string description, bool fatal)
        {
            // The fatal flag is not recorded for this call.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            TrackEvent("Exception", description, parameters);
        }

        public void TrackExceptionWithInfo(string description, Exception ex, Dictionary<string, string> parameters, bool fatal = false)
        {
            // Adds to the caller's dictionary, so the caller sees these keys afterwards. A
            // dictionary that already holds "fatal", "source" or "type" makes Add throw.
            parameters.Add("fatal", fatal.ToString());
            parameters.Add("source", ex.Source);
            parameters.Add("type", ex.GetType().ToString());
            TrackEvent("Exception", description, parameters);
        }

        public void SetPrinterModel(string printerModel)
        {
            this.printerModel = printerModel;
        }

        public string GetPrinterModel()
        {
            return printerModel;
        }

        public string GetLogFilePath()
        {
            return String.Format(logFilePathTemplate, printerModel);
        }
    }
}
