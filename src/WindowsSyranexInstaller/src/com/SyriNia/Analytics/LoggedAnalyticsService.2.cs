using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using WindowsServices;

namespace WindowsSyranexInstaller.src.com.SyriNia.Analytics
{
    /// <summary>
    /// Appends analytics events to a text file for each printer model under common program data
    /// instead of sending them.
    /// </summary>
    class LoggedAnalyticsService : IAnalyticsService
    {
        string commonPath;
        string logFilePathTemplate;
        string clientIdFilePath;
        string printerModel;

        public string ClientId { get; set; }

        public string CommonPath
        {
            get { return commonPath; }
        }

        public LoggedAnalyticsService(string printerModel)
        {
            this.printerModel = printerModel;
            commonPath = AnalyticsProxy.GetNextGenProgramDataPath();
            // {0} is filled with the printer model, so the default model gives
            // "Unknown\InstallLog.txt" under the common path.
            logFilePathTemplate = Path.Combine(commonPath, @"{0}\InstallLog.txt");
            clientIdFilePath = Path.Combine(CommonPath, AnalyticsProxy.GuidFileName);
        }

        public void TrackEvent(string action, string value, Dictionary<string, string> parameters)
        {
            string logFilePath = GetLogFilePath();
            FileStream logFile = null;

            // If the existing file cannot be opened, the event is silently dropped.
            if (File.Exists(logFilePath))
            {
                try
                {
                    logFile = File.Open(logFilePath, System.IO.FileMode.Append);
                }
                catch (Exception){}
            }
            else
            {
                // A newly created log grants Modify to the current account so later appends by
                // that account are allowed.
                Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
                logFile = File.Open(logFilePath, System.IO.FileMode.Create);
                FileSecurity fSecurity = File.GetAccessControl(logFilePath);
                fSecurity.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().Name, FileSystemRights.Modify, AccessControlType.Allow));
                File.SetAccessControl(logFilePath, fSecurity);
            }

            if(logFile != null)
            {
                // Each line is tab separated, as in "EventName:\tLanguageUsed\tValue:\ten\t"
                // followed by "key=value&" pairs; UploadLoggedAnalytics parses this layout, so the
                // two must change together.
                string outputLogLine = string.Format("EventName:\t{0}\tValue:\t{1}\t", action, value);
                foreach (string key in parameters.Keys)
                {
                    outputLogLine += string.Format("{0}={1}&", key, parameters[key]);
                }
                outputLogLine.Substring(0, outputLogLine.Length - 1);
                outputLogLine += '\n';
                byte[] outputBytes = Encoding.UTF8.GetBytes(outputLogLine);
                logFile.Write(outputBytes, 0, outputBytes.Length);
                logFile.Close();
            }

        }

        public void TrackException(string description, bool fatal)
        {
            var parameters = new Dictionary<string, string>();

            TrackEvent("Exception", description, parameters);
            
        }

        public void TrackExceptionWithInfo(string description, Exception ex, Dictionary<string,string> parameters, bool fatal = false)
        {
            // Add throws if the caller's dictionary already holds "fatal", "source" or "type".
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
