using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using com.Microsoft.Windows;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsServices;
using static com.Microsoft.Windows.WindowsProxy;

namespace WindowsSyranexInstaller.src.com.SyriNia.Analytics
{
    /// <summary>
    /// This is the front for analytics: events go to a local log until consent, and then the log is
    /// replayed to Google Analytics, which receives later events directly.
    /// </summary>
    public class InstallerAnalytics
    {
        private const string acceptedString = "Accepted";
        private const string declinedString = "Declined";

	/*
	 * The purpose of this ID is to associate together the analytics which were gathered by the program at a certain version.
	 * Should any breaking changes to the analytics tracking are made, be certain to update this ID to the new side by side
         * google analytics project ID
	 */
        private const string googleMeasurementId = "G-XXXXXXXXXX";

        public CaptureDataOptions CaptureDataStatus
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts with the local logging service so nothing leaves the machine before the user
        /// decides.
        /// </summary>
        private IAnalyticsService analyticsService = new LoggedAnalyticsService("Unknown");

        public InstallerAnalytics()
        {
            //Default capture data setting is undecided
            CaptureDataStatus = CaptureDataOptions.Undecided;
            LoadClientId();
        }

        /// <summary>
        /// The client ID file holds the ID on line one and the consent choice on line two. A
        /// missing file gets a new GUID and no choice, so the status stays Undecided; an unknown
        /// second line also counts as Undecided.
        /// </summary>
        public string LoadClientId()
        {
            string clientIdFilePath = Path.Combine(analyticsService.CommonPath, AnalyticsProxy.GuidFileName);
            if (File.Exists(clientIdFilePath))
            {
                string[] values = File.ReadAllLines(clientIdFilePath);
                if (values.Length > 0)
                {
                    analyticsService.ClientId = values[0];
                }

                if (values.Length > 1)
                {
                    switch (values[1])
                    {
                        case acceptedString:
                            CaptureDataStatus = CaptureDataOptions.Accepted;
                            break;
                        case declinedString:
                            CaptureDataStatus = CaptureDataOptions.Declined;
                            break;
                        default:
                            CaptureDataStatus = CaptureDataOptions.Undecided;
                            break;
                    }
                }
                
            }
            else
            {
                analyticsService.ClientId = Guid.NewGuid().ToString();
                Directory.CreateDirectory(Path.GetDirectoryName(clientIdFilePath));
                
                // Only the ID is written here; SaveCaptureDataStatus adds the consent line.
                File.WriteAllText(clientIdFilePath, analyticsService.ClientId);
                AnalyticsProxy.AddUserToFilePermissions(clientIdFilePath);
            }

            return analyticsService.ClientId;
        }

        /// <summary>
        /// Returns false instead of throwing, and reports the failure as an exception event; a null
        /// eventValue fails inside the try and is reported the same way.
        /// </summary>
        public bool SendStatistic(string eventName, object eventValue)
        {
            try
            {
                Dictionary<string, string> payload = new Dictionary<string, string>();
                analyticsService.TrackEvent(eventName, eventValue.ToString(), payload);
                return true;
            }
            catch (Exception ex)
            {
                SendException("Failed to send statistic analytics", ex);
                return false;
            }
        }

        public bool SendPageView(string pageType)
        {
            try
            {
                Dictionary<string, string> payload = new Dictionary<string, string>();
                analyticsService.TrackEvent("pageView", pageType, payload);
                return true;
            }
            catch (Exception ex)
            {
                SendException("Failed to send page view analytics", ex);
                return false;
            }
        }

        /// <summary>
        /// Swallows its own failures so that reporting an error can never raise another.
        /// </summary>
        public bool SendException(string description, Exception ex)
        {
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                analyticsService.TrackExceptionWithInfo(description, ex, parameters, fatal: false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Acts only while the local service is active: it switches to the Google service, replays
        /// each logged line through it, and then deletes the log, so later calls do nothing.
        /// </summary>
        public void UploadLoggedAnalytics()
        {
            if(analyticsService.GetType() == typeof(LoggedAnalyticsService))
            {
                LoggedAnalyticsService loggedService = ((LoggedAnalyticsService)analyticsService);
                SwitchAnalyticService(typeof(GoogleAnalyticsService));
                // loggedService still refers to the old local service, so this is the path of the
                // local log.
                string filePath = loggedService.GetLogFilePath();
                if (File.Exists(filePath))
                {
                    string[] lines = File.ReadAllLines(filePath);
                    foreach(string line in lines)
                    {
                        string eventName = null;
                        string eventValue = null;
                        Dictionary<string, string> eventParameters = new Dictionary<string, string>();
                        // Parses the layout written by LoggedAnalyticsService.TrackEvent; missing
                        // sections leave the name or the value null.
                        string[] lineSections = line.Split('\t');
                        if (lineSections.Length > 1 && lineSections[0].Equals("EventName:"))
                        {
                            eventName = lineSections[1];
                        }

                        if (lineSections.Length > 3 && lineSections[2].Equals("Value:"))
                        {
                            eventValue = lineSections[3];
                        }

                        if (lineSections.Length > 4)
                        {
                            string[] parameters = lineSections[4].Split('&');
                            foreach (string parameter in parameters)
                            {
                                string[] paramKeyValue = parameter.Split('=');
                                if (paramKeyValue.Length == 2)
                                {
                                    // A key repeated within one line throws from Add.
                                    eventParameters.Add(paramKeyValue[0], paramKeyValue[1]);
                                }
                            }
                        }
                        analyticsService.TrackEvent(eventName, eventValue, eventParameters);
                    }
                    // The file is deleted only after every line is replayed, so an exception
                    // partway through keeps it.
                    File.Delete(filePath);
                }
            }
        }

        public void SetPrinterModel(string printerModel)
        {
            analyticsService.SetPrinterModel(printerModel);
        }

        public string GetPrinterModel()
        {
            return analyticsService.GetPrinterModel();
        }

        /// <summary>
        /// Persists the choice on line two of the client ID file so that LoadClientId restores it
        /// on the next run; Undecided writes nothing, and write errors are ignored.
        /// </summary>
        public void SaveCaptureDataStatus(CaptureDataOptions status)
        {
            CaptureDataStatus = status;

            UploadLoggedAnalytics();
            SendStatistic("SyranexMayContactMe", status.ToString());

            string filePath = Path.Combine(analyticsService.CommonPath, AnalyticsProxy.GuidFileName);
            try
            {
                switch (status)
                {
                    case CaptureDataOptions.Accepted:
                        UploadLoggedAnalytics();
                        File.WriteAllLines(filePath, new string[] { analyticsService.ClientId, acceptedString });
                        break;
                    case CaptureDataOptions.Declined:
                        File.WriteAllLines(filePath, new string[] { analyticsService.ClientId, declinedString});
                        break;
                    case CaptureDataOptions.Undecided:
                        break;
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Carries the printer model and client ID over so events keep the same ID and log file.
        /// Only the switch to the Google service is handled, and any other type keeps the current
        /// service.
        /// </summary>
        private void SwitchAnalyticService(Type type)
        {
            string printerModel = analyticsService.GetPrinterModel();
            string clientId = analyticsService.ClientId;
            string commonAppData = analyticsService.CommonPath;

            if (type == typeof(GoogleAnalyticsService) && analyticsService.GetType() != typeof(GoogleAnalyticsService))
            {
                WindowsProxy winProxy = WindowsProxy.GetSystemProxy();
                // The product version of this installer's own assembly is reported as the utility
                // version.
                string printUtilityVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
                analyticsService = new GoogleAnalyticsService(googleMeasurementId, printerModel, printUtilityVersion, "Misc", commonAppData);
            }
            analyticsService.SetPrinterModel(printerModel);
            analyticsService.ClientId = clientId;
        }

    }
}
