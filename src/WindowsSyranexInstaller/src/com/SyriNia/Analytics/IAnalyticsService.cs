using System.Collections.Generic;

namespace WindowsSyranexInstaller.src.com.SyriNia.Analytics
{
    /// <summary>
    /// Undecided is the first member, so an unset consent value means the user has not answered
    /// yet.
    /// </summary>
    public enum CaptureDataOptions { Undecided, Accepted, Declined };

    public interface IAnalyticsService
    {
        void TrackEvent(string action, string value, Dictionary<string,string> parameters);

        void TrackException(string description, bool fatal);
        void TrackExceptionWithInfo(string description, System.Exception ex, Dictionary<string, string> parameters, bool fatal=false);

        void SetPrinterModel(string printerModel);

        string GetPrinterModel();

        string CommonPath { get; }

        // Needs to be persistent globally unique id.  Should be Mac address or product key
        string ClientId { get; set; }
    }
}
