namespace WindowsSyranexInstaller.src.com.SyriNia.Logging
{
    /// <summary>
    /// Every step, panel and helper writes its log lines through this interface.
    /// </summary>
    public interface ILogger
    {
        void Log(LogLevel level, string message);
    }
}
