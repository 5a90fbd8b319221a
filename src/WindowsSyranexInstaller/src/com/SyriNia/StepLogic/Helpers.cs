/*
 * Shared helpers for the installer steps: the key names used in the step context, the event data
 * for a finished driver install, and the mapping from the language picker's native-language names
 * to cultures.
 */
using System;
using System.Globalization;

namespace WindowsSyranexInstaller.src.com.SyriNia.StepLogic
{
    /// <summary>
    /// Keys into StepContext, each equal to its own name. The const ones are compile-time constants
    /// and can serve as switch case labels, which the static readonly ones cannot; both kinds
    /// compare equal to the same plain string.
    /// </summary>
    class ContextConsts
    {
        public static readonly string ModelName = "ModelName";
        public static readonly string BonjourDetected = "BonjourDetected";
        public static readonly string SelectedDeviceIP = "SelectedDeviceIP";
        public static readonly string SelectedDeviceName = "SelectedDeviceName";
        public static readonly string DisplayUSBWarning = "DisplayUSBWarning";
        public static readonly string FoundDeviceViaUSB = "FoundDeviceViaUSB";
        public static readonly string SerialNumberViaUSB = "SerialNumberViaUSB";
        public static readonly string WarningDisplayed = "WarningDisplayed";
        public const string DriverVersion = "DriverVersion";
        public const string PrintUtilityVersion = "PrintUtilityVersion";
        public const string CommunicationServiceVersion = "CommunicationServiceVersion";
        public static readonly string PrematureUSBFlag = "PrematureUSBFlag";
        public static readonly string AvailableDevices = "AvailableDevices";
        public static readonly string SerialNumber = "SerialNumber";
        public static readonly string SelectedLanguage = "SelectedLanguage";
        public const string NetworkPortOpened = "NetworkPortOpened";
        public static readonly string FoundDevice = "FoundDevice";
        public static readonly string ConnectionType = "ConnectionType";
        public const string InstallerModel = "InstallerModel";
        /// <summary>
        /// ConnectionIssuePanel reads this key and hides its Retry button only when the value is
        /// exactly "False".
        /// </summary>
        public static readonly string DisplayRetryButton = "DisplayRetryButton";
        public const string TotalInstallSize = "TotalInstallSize";
        public static readonly string CurrentInstallSize = "CurrentInstallSize";
        public const string CurrentInstallProgress = "CurrentInstallProgress";
        public static readonly string SetupApiLogRedirected = "SetupApiLogRedirected";
    }

    /// <summary>
    /// Carries a success flag and an error code as public fields, both set by the constructor.
    /// </summary>
    public class DriverInstallFinishedEventArgs: EventArgs
    {
        public bool Succeeded;
        public int ErrorCode;
        public DriverInstallFinishedEventArgs(bool succeeded, int errorCode)
        {
            this.Succeeded = succeeded;
            this.ErrorCode = errorCode;
        }
    }

    static class LanguageHelper
    {
        /// <summary>
        /// Display names, each written in its own language. Every entry has a matching case in
        /// GetCultureInfo, listed in the same order.
        /// </summary>
        public static string[] LanguageStrings = new string[] {
            "English", "български", "čeština", "Dansk", "Deutsch", "Español", "Eesti", "Suomi", "Français", "Hrvatski", "Magyar", "Indonesia (Indonesia)", "Italiano", "日本語", "한국어","Melayu (Malaysia)", "Nederlands", "Norsk", "Polski", "Português", "Română", "русский", "Slovenčina", "Slovenščina", "Svenska", "ไทย (ไทย)", "Türkçe", "Tiếng Việt", "中文(中国)", "中文(台灣)" };
        /// <summary>
        /// Maps a display name to a culture by exact, case-sensitive match, so "english", any
        /// unlisted name and null all fall back to en-US. English, Indonesian, Malay, Thai and both
        /// Chinese names give region-specific cultures such as "zh-TW"; the rest give neutral ones
        /// such as "de". Each call creates new CultureInfo objects.
        /// </summary>
        public static CultureInfo GetCultureInfo(string newLanguage)
        {
            CultureInfo ci = new CultureInfo("en-US");
            switch (newLanguage)
            {
                case "English": ci = new CultureInfo("en-US"); break;
                case "български": ci = new CultureInfo("bg"); break;
                case "čeština": ci = new CultureInfo("cs"); break;
                case "Dansk": ci = new CultureInfo("da"); break;
                case "Deutsch": ci = new CultureInfo("de"); break;
                case "Español": ci = new CultureInfo("es"); break;
                case "Eesti": ci = new CultureInfo("et"); break;
                case "Suomi": ci = new CultureInfo("fi"); break;
                case "Français": ci = new CultureInfo("fr"); break;
                case "Hrvatski": ci = new CultureInfo("hr"); break;
                case "Magyar": ci = new CultureInfo("hu"); break;
                case "Indonesia (Indonesia)": ci = new CultureInfo("id-ID"); break;
                case "Italiano": ci = new CultureInfo("it"); break;
                case "日本語": ci = new CultureInfo("ja"); break;
                case "한국어": ci = new CultureInfo("ko"); break;
                case "Melayu (Malaysia)": ci = new CultureInfo("ms-MY"); break;
                case "Nederlands": ci = new CultureInfo("nl"); break;
                case "Norsk": ci = new CultureInfo("no"); break;
                case "Polski": ci = new CultureInfo("pl"); break;
                case "Português": ci = new CultureInfo("pt"); break;
                case "Română": ci = new CultureInfo("ro"); break;
                case "русский": ci = new CultureInfo("ru"); break;
                case "Slovenčina": ci = new CultureInfo("sk"); break;
                case "Slovenščina": ci = new CultureInfo("sl"); break;
                case "Svenska": ci = new CultureInfo("sv"); break;
                case "ไทย (ไทย)": ci = new CultureInfo("th-TH"); break;
                case "Türkçe": ci = new CultureInfo("tr"); break;
                case "Tiếng Việt": ci = new CultureInfo("vi"); break;
                case "中文(中国)": ci = new CultureInfo("zh-CN"); break;
                case "中文(台灣)": ci = new CultureInfo("zh-TW"); break;
            }
            return ci;
        }
    }
}
