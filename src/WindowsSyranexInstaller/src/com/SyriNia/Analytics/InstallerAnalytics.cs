/*
 * Holds the installer's analytics consent state and sends events either to a local log or to
 * Google Analytics. It starts with a LoggedAnalyticsService, so events first go to disk.
 * LoadClientId reads or creates the id file in that service's CommonPath: the first line is the
 * client id and the second is the consent status. Saving the status as Accepted swaps in a
 * GoogleAnalyticsService, replays every logged line to it, deletes the log and rewrites the file
 * with the status. The Send methods return false only when the tracking call throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using com.Microsoft.Windows;
using WindowsServices;
using System.Diagnostics;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Reflection;

namespace WindowsSyranexInstaller.src.com.SyriNia.Analytics
{
    public class InstallerAnalytics
    {
        /// <summary>
        /// Changed only by LoadClientId and SaveCaptureDataStatus.
        /// </summary>
        public CaptureDataOptions CaptureDataStatus { get; private set; }
        /// <summary>
        /// Replaced at most once, by SwitchAnalyticService, and only with a GoogleAnalyticsService.
        /// </summary>
        private IAnalyticsService analyticsService = new LoggedAnalyticsService("Unknown");
        private const string acceptedString = "Accepted";
        private const string declinedString = "Declined";
        private const string googleMeasurementId = "G-XXXXXXXXXX";

        public InstallerAnalytics()
        {
            CaptureDataStatus = CaptureDataOptions.Undecided;
            // File errors in LoadClientId are not caught, so they leave the constructor.
            LoadClientId();
        }

        public string LoadClientId()
        {
            string clientIdFilePath = Path.Combine(analyticsService.CommonPath, AnalyticsProxy.GuidFileName);
            if (File.Exists(clientIdFilePath))
            {
                string[] fileContent = File.ReadAllLines(clientIdFilePath);
                if (fileContent.Length >= 1)
                {
                    analyticsService.ClientId = fileContent[0];
                }
                if (fileContent.Length >= 2)
                {
                    // Example: a file with the lines "<id>" and "Declined" sets Declined. Any
                    // other second line sets Undecided, and a one-line file leaves the status as
                    // it was.
                    switch (fileContent[1])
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
                // The new file holds only the id, so the status stays Undecided until
                // SaveCaptureDataStatus writes a second line.
                analyticsService.ClientId = Guid.NewGuid().ToString();
                Directory.CreateDirectory(Path.GetDirectoryName(clientIdFilePath));
                File.WriteAllText(clientIdFilePath, analyticsService.ClientId);
                AnalyticsProxy.AddUserToFilePermissions(clientIdFilePath);
            }
            return analyticsService.ClientId;
        }

        /// <summary>
        /// true means the tracking call returned, not that the event was delivered. A null
        /// eventValue throws on ToString and is reported as an exception event instead.
        /// </summary>
        public bool SendStatistic(string eventName, object eventValue)
        {
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                analyticsService.TrackEvent(eventName, eventValue.ToString(), parameters);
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
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                analyticsService.TrackEvent("pageView", pageType, parameters);
                return true;
            }
            catch (Exception ex)
            {
                SendException("Failed to send page view analytics", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns false only when tracking itself throws; with the logged service, a null ex
        /// throws when its Source is read.
        /// </summary>
        public bool SendException(string description, Exception ex)
        {
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                analyticsService.TrackExceptionWithInfo(description, ex, parameters);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void UploadLoggedAnalytics()
        {
            // Check if Logged
            if (analyticsService.GetType() == typeof(LoggedAnalyticsService))
            {
                // Kept in a local because the switch below replaces the field, and the log path
                // must come from the logged service.
                LoggedAnalyticsService loggedService = (LoggedAnalyticsService)analyticsService;
                SwitchAnalyticService(typeof(GoogleAnalyticsService));
                string logFilePath = loggedService.GetLogFilePath();
                if (File.Exists(logFilePath))
                {
                    // All lines are read before any is replayed. The file is deleted after the
                    // loop without waiting for the background posts to finish.
                    string[] entries = File.ReadAllLines(logFilePath);
                    foreach (var entry in entries)
                    {
                        string actionName = null;
                        string value = null;
                        Dictionary<string, string> parameters = new Dictionary<string, string>();
                        // Parse Event
                        var entryParts = entry.Split('\t');
                        // Lines look like "EventName:\t{action}\tValue:\t{value}\t{k=v&k=v}".
                        // Example: "EventName:\tpageView\tValue:\tWelcome\tsource=Setup" gives
                        // action pageView, value Welcome and {source: Setup}.
                        if (entryParts.Length > 1 && entryParts[0].Equals("EventName:"))
                        {
                            actionName = entryParts[1];
                        }
                        if (entryParts.Length > 3 && entryParts[2].Equals("Value:"))
                        {
                            value = entryParts[3];
                        }
                        if (entryParts.Length > 4)
                        {
                            // With no parameters the fifth field is empty, giving one piece
                            // without '=' that is skipped. A pair whose value contains '=' also
                            // splits into more than two parts and is skipped.
                            var parameterParts = entryParts[4].Split('&');
                            foreach (var param in parameterParts)
                            {
                                var paramValues = param.Split('=');
                                if (paramValues.Length == 2)
                                {
                                    parameters.Add(paramValues[0], paramValues[1]);
                                }
                            }
                        }
                        // Replayed events get the Google service's default category, "Misc".
                        analyticsService.TrackEvent(actionName, value, parameters);
                    }
                    // Delete Log File
                    File.Delete(logFilePath);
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

        public void SaveCaptureDataStatus(CaptureDataOptions status)
        {
            this.CaptureDataStatus = status;
            // Sent before the file is updated, through whichever service is current; on Accepted
            // this event is already in the log when the log is replayed.
            this.SendStatistic("SyranexMayContactMe", status.ToString());
            string clientIdFilePath = Path.Combine(analyticsService.CommonPath, AnalyticsProxy.GuidFileName);
            try
            {
                switch (status)
                {
                    case CaptureDataOptions.Accepted:
                        // Send analytics from log
                        this.UploadLoggedAnalytics();
                        // The upload runs before the write, so if it throws the status line is not
                        // written and the empty catch hides the error.
                        File.WriteAllLines(clientIdFilePath, new string[] { analyticsService.ClientId, acceptedString });
                        break;
                    case CaptureDataOptions.Declined:
                        // Declined keeps the logged service, so later events continue to go only
                        // to the local log.
                        File.WriteAllLines(clientIdFilePath, new string[] { analyticsService.ClientId, declinedString });
                        break;
                    case CaptureDataOptions.Undecided:
                        // Do Not modify file
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Carries the printer model, client id and common path over to the new service. Copying
        /// ClientId means GoogleAnalyticsService.GetClientId returns it without reading its own id
        /// file.
        /// </summary>
        private void SwitchAnalyticService(Type type)
        {
            string printerModel = analyticsService.GetPrinterModel();
            string clientId = analyticsService.ClientId;
            string commonDataPath = analyticsService.CommonPath;

            if (
                type == typeof(GoogleAnalyticsService) &&
                analyticsService.GetType() != typeof(GoogleAnalyticsService))
            {
                WindowsProxy.GetSystemProxy();
                // The product version of the running assembly becomes the reported app version,
                // and "Misc" becomes the default event category.
                string installerVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

                analyticsService = new GoogleAnalyticsService(googleMeasurementId, printerModel, installerVersion, "Misc", commonDataPath);
            }
            // Runs even when no new service was created, reapplying the same values.
            analyticsService.SetPrinterModel(printerModel);
            analyticsService.ClientId = clientId;
        }
    }
}
