/*
 * Builds event payloads and posts them as JSON to the Google Analytics measurement endpoint, as an
 * IAnalyticsService. The constructor settles the measurement id, the API secret and the target URI
 * once, and records the OS platform and region. Every tracking call then goes through
 * SetBaseEventValues, which fixes the client id, and AddBasicInfoToEventParams, which adds app,
 * screen, language, OS and optional IP details. The finished payload goes to PostData, which sends
 * it in the background. A blank id, or an id not starting with "G-", makes every tracking call
 * return before anything is built. The IP address and its validity flag are read and written only
 * under _lockObject.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using com.SyriNia.src.InstallLogic;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using System.Windows.Forms;

namespace WindowsSyranexInstaller.src.com.SyriNia.Analytics {
    public class GoogleAnalyticsService : IAnalyticsService {
        // Testing Keys
        private const string MeasurementIdTest = "G-XXXXXXXXXX";
        private const string MeasurementIdProd = "";
        private const string ApiSecretTest = "YOUR_API_SECRET";
        private const string ApiSecretProd = "";
        /// <summary>
        /// {0} takes the API secret and {1} the measurement id, which matches the argument order in
        /// the constructor's string.Format.
        /// </summary>
        private const string UnformattedUri = "https://www.google-analytics.com/mp/collect?api_secret={0}&measurement_id={1}";
        /// <summary>
        /// File under CommonPath that GetClientId reads, or creates on first use, to keep the
        /// client id between runs.
        /// </summary>
        private const string AnalyticsIdFileName = "UserGuid.txt";
        private const string ExceptionCategory = "Exception";
        private const string FatalExceptionMark = "FATAL: ";

        /// <summary>
        /// Null until GetClientId or a caller sets it; once it is non-null, GetClientId returns it
        /// without touching the file, so assigning it from outside overrides the stored id.
        /// </summary>
        public string ClientId {
            get;
            set; }
        public string CommonPath { get; }
            
        // The URI that will receive all posted analytics
        private Uri _uri;
        // The id used to identify the Google Measurement
        private string _targetMeasurementID;
        /// <summary>
        /// After ParseTrackingOrMeasurementId this is ApiSecretTest or blank, and it stays null
        /// when the id did not start with "G-".
        /// </summary>
        private string _targetApiSecret;
        // The id used to uniquely identify the installed app
        private string _appName;
        // The version of the Syranex Installer (used for grouping)
        private string _appVersion;
        // The default category to use when tracking events.
        private string _defaultCategory;
        // Useful to track user info. Set when the service is created.
        private string _osPlatform;
        private string _osRegion;
        // To be send to the tracking output. Used for location tracking purposes in Google Analytics
        private string _ipAddress;
        // Indicates whether _ipAddress is a validated IP Address to be used with analytics
        private bool _safeToUseIPAddress;

        // Lock object used for managing thread safety of class
        private readonly object _lockObject = new object();

        // Initializes GoogleAnalytics setting based on available data.
        public GoogleAnalyticsService(
            string trackingOrMeasurementID,
            string appName,
            string appVersion,
            string defaultCategory,
            string commonDataPath) {
            // Check measurement Id + measure against known id. Set secret accordingly if id matches.
            ParseTrackingOrMeasurementId(trackingOrMeasurementID);
            // SetPrinterModel later overwrites _appName, so after that call the printer model is
            // what gets reported as appName and inside appVersion.
            _appName = appName;
            _appVersion = appVersion;
            _defaultCategory = defaultCategory;
            CommonPath = commonDataPath;

            // Collection of information that will not change as app runs.
            _osPlatform = OSPlatformHelper.GetCurrentOSPlatform();            
            // The region lookup is not wrapped in a try, so an exception from it leaves the
            // constructor.
            _osRegion = this.GetOSRegionInfo();
            // The URI is built only when both the measurement id and the secret are non-blank
            // after trimming spaces; otherwise _uri is left unset.
            if (this._targetMeasurementID != null &&
                !this._targetMeasurementID.Trim(' ').Equals("") &&
                this._targetApiSecret != null &&
                !this._targetApiSecret.Trim(' ').Equals(""))
            {
                this._uri = new Uri(string.Format(
                    UnformattedUri,
                    this._targetApiSecret,
                    this._targetMeasurementID
                ));
            }
        }

        // Sends data about events.
        public void TrackEvent(string action, string value, Dictionary<string, string> parameters)
        {
            // Uses the category given to the constructor; InstallerAnalytics passes "Misc".
            TrackEvent(this._defaultCategory, action, value, parameters);
        }

        // Sends data about errors and exceptions
        public void TrackException(string description, bool fatal = false)
        {
            // IsNullOrEmpty covers both disabled cases from ParseTrackingOrMeasurementId: the
            // blank id and the null left by a non-"G-" id.
            if (string.IsNullOrEmpty(this._targetMeasurementID))
            {
                return;
            }
            // GetClientId runs inside SetBaseEventValues, so the first tracked event also loads or
            // creates the persisted client id.
            Dictionary<string, object> payload = SetBaseEventValues();
            Dictionary<string, object> exceptionEventDetails = new Dictionary<string, object>();
            // The event name is the raw constant and does not go through CleanUpEventName; the
            // eventCategory and eventName params below are "Exception" as well.
            exceptionEventDetails.Add("name", ExceptionCategory);
            Dictionary<string, object> exceptionEventValueParams = new Dictionary<string, object>();
            exceptionEventValueParams = AddBasicInfoToEventParams(exceptionEventValueParams, ExceptionCategory, ExceptionCategory);
            exceptionEventValueParams.Add("isFatal", fatal);
            if (!string.IsNullOrEmpty(description))
            {
                // The description is cut to 100 characters, and an empty description leaves
                // eventLabel out.
                exceptionEventValueParams.Add("eventLabel", CleanParameterValue(description));
            }
            exceptionEventDetails.Add("params", exceptionEventValueParams);
            // Payload shape is {client_id, user_id, events: [{name, params}]}, with exactly one
            // event per post.
            Dictionary<string, object>[] events = new Dictionary<string, object>[] { exceptionEventDetails };
            payload.Add("events", events);
            this.PostData(payload);
        }

        // Sends data about errors and exceptions. Additionally includes detailed information about exception for tracking.
        public void TrackExceptionWithInfo(string description, Exception ex, Dictionary<string, string> parameters, bool fatal = false)
        {
            // TrackException runs first and fills ClientId through SetBaseEventValues, which is
            // why the ClientID entry below is populated. Any later failure is swallowed, for
            // example a null parameters dictionary or a caller key that already exists such as
            // "ClientID", so the caller cannot tell whether the second event was sent.
            try
            {
                if (string.IsNullOrEmpty(this._targetMeasurementID))
                {
                    return;
                }
                // Additional Tracking details to send
                TrackException(description, fatal);

                // Message with exception info
                Dictionary<string, string> miscParameters = new Dictionary<string, string>(parameters);
                // Update with user info like ip address, platform, region, etc.
                miscParameters.Add("ClientID", this.ClientId);
                // Joins name and version with " - ", the same form AddBasicInfoToEventParams uses
                // for appVersion.
                miscParameters.Add("AppVersion", this._appName + " - " + this._appVersion);
                miscParameters.Add("OSInfo", this._osPlatform);
                miscParameters.Add("OSRegion", this._osRegion);
                lock (_lockObject)
                {
                    if (this._safeToUseIPAddress)
                    {
                        miscParameters.Add("ipAddress", this._ipAddress);
                    }
                }
                // Sends a second event with category Exception. The description becomes the action
                // and is cleaned into an event name, so "Install failed" becomes "Install_failed".
                // The full exception text, cut to 100 characters, becomes the label; a null
                // exception leaves the label out.
                TrackEvent(ExceptionCategory, description, ex?.ToString(), miscParameters);
            }
            catch { }
        }

        // Sets the ip Address (without the port) for use in Google Analytics
        public bool SetIPAddressInfo(string ipAddress)
        {
            if (!IsValidIpAddress(ipAddress))
            {
                return false;
            }
            // Get IP Address without port.
            string ipAddressNoPort = ipAddress.Split(':').FirstOrDefault();
            lock (this._lockObject)
            {
                // The first accepted address wins; later valid calls still return true but do not
                // replace it.
                if (this._safeToUseIPAddress)
                {
                    return true;
                }
                this._ipAddress = ipAddressNoPort;
                this._safeToUseIPAddress = true;
            }
            return true;
        }

        // Obtains Analytics Id Used for site tracking. Generates guid and saves as file if none exists.
        public string GetClientId()
        {
            // Any failure while reading or writing the file, including a null CommonPath in
            // Path.Combine, falls back to a fresh GUID that is cached in ClientId but never saved.
            try
            {
                if (ClientId != null)
                {
                    return ClientId;
                }

                string userIdFile = Path.Combine(this.CommonPath, AnalyticsIdFileName);
                if (File.Exists(userIdFile))
                {
                    // The whole file text is used as the id, with no trimming.
                    this.ClientId = File.ReadAllText(userIdFile);
                }
                else
                {
                    // A new id is written only when no file exists yet; this method never rewrites
                    // an existing file.
                    this.ClientId = System.Guid.NewGuid().ToString();
                    // Save guid in file for future use.
                    using (StreamWriter writer = File.CreateText(userIdFile))
                    {
                        writer.Write(this.ClientId);
                    }
                }
            }
            catch
            {
                this.ClientId = Guid.NewGuid().ToString();
            }
            return this.ClientId;
        }

        public void SetPrinterModel(string printerModel)
        {
            this._appName = printerModel;
        }

        public string GetPrinterModel()
        {
            return this._appName;
        }

        private void TrackEvent(string category, string action, string value, Dictionary<string, string> parameters)
        {
            // Logged before the measurement id check, so this verbose line appears even when
            // nothing will be sent.
            CustomBootstrapperApplication.Installer.mLogger.Log(LogLevel.VERBOSE, $"Sending Analytic {action} event...");
            if (string.IsNullOrEmpty(this._targetMeasurementID))
            {
                return;
            }
            Dictionary<string, object> payload = SetBaseEventValues();
            Dictionary<string, object> eventDetails = new Dictionary<string, object>();
            // The action becomes the event name after cleaning, e.g. "Page View!" becomes
            // "Page_View!", then "Page_View_", then loses its trailing underscore to give
            // "Page_View".
            eventDetails.Add("name", CleanUpEventName(action));
            Dictionary<string, object> eventValueParams = new Dictionary<string, object>();
            // category and action pass through CleanParameterValue, which needs them to be
            // non-null.
            eventValueParams = AddBasicInfoToEventParams(eventValueParams, category, action);

            if (!string.IsNullOrEmpty(value))
            {
                eventValueParams.Add("eventLabel", CleanParameterValue(value));
            }
            // Custom parameters are nested under a single "eventValue" key and serialized as a
            // JSON object; they are omitted when the dictionary is null or empty.
            if (parameters != null && parameters.Count > 0)
            {
                eventValueParams.Add("eventValue", parameters);
            }
            eventDetails.Add("params", eventValueParams);
            Dictionary<string, object>[] events = new Dictionary<string, object>[] { eventDetails };
            payload.Add("events", events);
            this.PostData(payload);
        }

        private Dictionary<string,object> AddBasicInfoToEventParams(Dictionary<string,object> eventParametersDictionary, string category, string action)
        {
            eventParametersDictionary.Add("appVersion", string.Format("{0} - {1}", this._appName, _appVersion));
            eventParametersDictionary.Add("appName", this._appName);
            eventParametersDictionary.Add("eventCategory", CleanParameterValue(category));
            eventParametersDictionary.Add("eventName", CleanParameterValue(action));
            eventParametersDictionary.Add("engagement_time_msec", 1);
            // Read from the primary display at the moment of each event, giving e.g. "1920x1080".
            eventParametersDictionary.Add("screenResolution", string.Format(
                "{0}x{1}",
                Screen.PrimaryScreen.Bounds.Width,
                Screen.PrimaryScreen.Bounds.Height));
            // Uses the UI culture of the calling thread, so the value depends on which thread
            // tracks the event.
            eventParametersDictionary.Add("language", Thread.CurrentThread.CurrentUICulture.Name);
            eventParametersDictionary.Add("osWithVersion", this._osPlatform);
            eventParametersDictionary.Add("osRegion", this._osRegion);
            // Read under the same lock that SetIPAddressInfo writes under, so the flag and the
            // address are always seen together.
            lock (this._lockObject)
            {
                if (this._safeToUseIPAddress)
                {
                    eventParametersDictionary.Add("ipAddress", this._ipAddress);
                }
            }
            return eventParametersDictionary;
        }

        private void PostData(Dictionary<string, object> values)
        {
            // Fire-and-forget: the caller returns before serialization or upload, and the Task is
            // not kept, so there is no completion signal or retry. Posts can run concurrently, so
            // their order is not fixed.
            Task.Run(() =>
            {
                try
                {
                    // Serialize Google Analytics Data
                    string serializedData = JsonConvert.SerializeObject(values);
                    // The serialized body and its media type go to the WebClient below, whose
                    // UploadString sends the body as a POST to _uri.
                    StringContent stringContent = new StringContent(serializedData, Encoding.UTF8, "application/json");
                    // Then send using WebClient
                    using (WebClient webClient = new WebClient
                    {
                        Headers = { [HttpRequestHeader.ContentType] = stringContent.MediaType }
                    })
                        webClient.UploadString(this._uri, stringContent.Content);
                }
                catch (Exception e)
                {
                    // Every failure, network errors included, ends here as one verbose log line
                    // and is never rethrown to the tracking caller.
                    CustomBootstrapperApplication.Installer?.mLogger?.Log(LogLevel.VERBOSE, $"Exception while posting analytics data: {e.Message}");
                }
            });
        }

        /// <summary>
        /// client_id and user_id both carry the same id from GetClientId.
        /// </summary>
        private Dictionary<string, object> SetBaseEventValues()
        {
            Dictionary<string, object> payload = new Dictionary<string, object>();
            string clientId = this.GetClientId();
            payload.Add("client_id", clientId);
            payload.Add("user_id", clientId);
            return payload;
        }

        // Checks if userMeasurementId matches either test or production id based
        // on compared id. Associates api secret to tracking Id.
        private void ParseTrackingOrMeasurementId(string id) {
            // Null or space-only ids set both fields to empty strings, and every tracking call
            // then returns early.
            if (id == null || id.Trim(' ').Equals("")) {
                this._targetMeasurementID = "";
                this._targetApiSecret = "";
                return;
            }

            // Only ids beginning with "G-" match; any other id hits no case and leaves both fields
            // null, which the tracking calls also treat as disabled.
            switch (id) {
                case string currentId when currentId.StartsWith("G-"):
                    this._targetMeasurementID = currentId;
                    // Only the test measurement id gets a secret; any other "G-" id gets a blank
                    // one, and the constructor then builds no URI.
                    this._targetApiSecret = this._targetMeasurementID == MeasurementIdTest ? ApiSecretTest : "";
                    break;
            }
        }

        /// <summary>
        /// Expects a non-null name that keeps at least one character after cleaning. Example: "
        /// Driver Install: OK " trims to "Driver Install: OK". The space becomes '_' to give
        /// "Driver_Install:_OK", and ':' becomes '_' to give "Driver_Install__OK". The "__" then
        /// collapses, returning "Driver_Install_OK".
        /// </summary>
        private string CleanUpEventName(string originalEventName){
            string cleanedString = originalEventName.Trim();
            cleanedString = cleanedString.Replace(' ', '_');
            for (int i = 0; i < cleanedString.Length; i++) {
                char currentChar = cleanedString[i];
                if (char.IsLetterOrDigit(currentChar) == false &&
                    object.Equals('_', currentChar) == false) {
                    // Replace swaps every occurrence of the character at once, and the string
                    // length does not change, so the index loop stays valid.
                    cleanedString = cleanedString.Replace(currentChar, '_');
               }
            }
            // Each Replace makes a single pass, so runs of up to four underscores end as one,
            // while e.g. a run of five ends as "__".
            cleanedString = cleanedString.Replace("___", "_");
            cleanedString = cleanedString.Replace("__", "_");
            // Removes only one trailing underscore; leading underscores are kept.
            if (cleanedString[cleanedString.Length-1] == '_') {
                cleanedString = cleanedString.Remove(cleanedString.Length - 1, 1);
            }
            // The 40-character cap is applied after all cleaning.
            if (cleanedString.Length > 40) {
                cleanedString = cleanedString.Substring(0, 40);
            }
            return cleanedString;
        }

        private string CleanParameterValue(string originalString) {
            // Keeps the first 100 characters. A null string throws here, so callers test optional
            // values with IsNullOrEmpty first.
            if (originalString.Length > 100) {
                return originalString.Substring(0, 100);
            }
            return originalString;
        }

        private bool IsValidIpAddress(string ipAddressString) {
            if (ipAddressString == null || ipAddressString.Trim(' ').Equals("")) {
                return false;
            }
            ipAddressString = ipAddressString.Trim();
            string[] ipArray = ipAddressString.Split('.', ':');
            if (ipArray.Length != 5) {
                // Invalid string provided, no valid port or expected "." separation
                return false;
            }

            // Only the four octets are range-checked to 0..255; the fifth part, the port, is never
            // examined.
            for (int i = 0; i < ipArray.Length-1; i++) {
                string currentComponent = ipArray[i];
                int ipNum = int.MinValue;
                if (int.TryParse(currentComponent, out ipNum)) {
                    if (ipNum < 0 || ipNum > 255) {
                        return false;
                    }
                } else {
                    return false;
                }
            }
            return true;
        }

        private string GetOSRegionInfo() {
            // Clears cached culture data so the culture read below reflects the current system
            // settings.
            Thread.CurrentThread.CurrentCulture.ClearCachedData();
            // The thread is never started; it exists only to read the culture a fresh thread gets,
            // ignoring any culture set on the current thread.
            Thread newThread = new Thread(() => { return; });
            CultureInfo culture = newThread.CurrentCulture;
            // RegionInfo needs a culture name that includes a region; e.g. "en-US" yields "United
            // States".
            return new RegionInfo(culture.Name).EnglishName;
        }
    }
}
