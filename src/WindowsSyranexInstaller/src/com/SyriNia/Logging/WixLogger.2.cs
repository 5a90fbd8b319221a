using WindowsSyranexInstaller.src;
using LL = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel;

namespace WindowsSyranexInstaller.src.com.SyriNia.Logging
{
    /// <summary>
    /// Writes installer messages to the Burn engine log.
    /// </summary>
    public class WixLogger : ILogger
    {
        private CustomBootstrapperApplication CustomBootstrapperApplication
        {
            get;
            set;
        }

        public WixLogger(CustomBootstrapperApplication customBootstrapperApplication)
        {
            this.CustomBootstrapperApplication = customBootstrapperApplication;
        }

        public void Log(LogLevel level, string message)
        {
            // Every message goes out at the engine's Standard level, and the own level survives
            // only as a prefix, as in "[Debug] text".
            var logLevel = LL.Standard;
            message = string.Format("[{0}] {1}", level.ToString(), message);

            this.CustomBootstrapperApplication.Engine.Log(logLevel, message);
        }
    }
}
