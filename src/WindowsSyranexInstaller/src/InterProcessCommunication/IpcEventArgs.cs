using System;

namespace InterProcessCommunication
{
    public delegate void ProgressUpdateEventHandler(object sender, ProgressUpdateEventEventArgs e);
    public delegate void ClientProcessFinishedEventHandler(object sender, ClientProcessFinishedEventArgs e);
    public delegate void AnalyticsUpdateEventHandler(object sender, AnalyticsUpdateEventArgs e);

    /// <summary>
    /// The client has reached PercentWhole and asks the UI to draw towards it, one percent every
    /// StepTimeInMilliseconds. The client waits for the answer (IpcServer.SendProgressUpdateComplete).
    /// </summary>
    public class ProgressUpdateEventEventArgs : EventArgs
    {
        public double PercentWhole { get; set; }
        public double StepTimeInMilliseconds { get; set; }
    }

    /// <summary>
    /// The client's last message. LogFileName is the client's own log, to be merged into the
    /// installer log when LogFileProduced is true.
    /// </summary>
    public class ClientProcessFinishedEventArgs : EventArgs
    {
        public bool Succeeded { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public bool LogFileProduced { get; set; }
        public string LogFileName { get; set; }
    }

    /// <summary>
    /// A statistic the client wants sent through the installer's analytics.
    /// </summary>
    public class AnalyticsUpdateEventArgs : EventArgs
    {
        public string EventName { get; set; }
        public string EventValue { get; set; }
    }
}
