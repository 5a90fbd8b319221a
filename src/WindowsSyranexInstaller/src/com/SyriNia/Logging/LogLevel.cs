namespace WindowsSyranexInstaller.src.com.SyriNia.Logging
{
    /// <summary>
    /// The levels written as "[Level]" in log lines. ElevatedProcessHelper.TransferLogFile looks
    /// for each name in the elevated process's log, so the names are part of the file format.
    /// </summary>
    public enum LogLevel
    {
        None,
        Mandatory,
        Error,
        ERROR,
        ERROR_OCC,
        Warning,
        Analytic,
        Basic,
        Info,
        PRODUCTION,
        Debug,
        DEBUG,
        DEBUG2,
        DEBUG_INFO,
        TRACE,
        VERBOSE
    }
}
