using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace WindowsSyranexInstaller.src.com.SyriNia.Logging
{
    public class WixLogger : ILogger
    {
        private CustomBootstrapperApplication CustomBootstrapperApplication { get; set; }

        public WixLogger(CustomBootstrapperApplication customBootstrapperApplication)
        {
            this.CustomBootstrapperApplication = customBootstrapperApplication;
        }

        public void Log(LogLevel level, string message)
        {
            Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel wixLogLevel = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard;
            message = $"[{level.ToString()}] {message}";
            this.CustomBootstrapperApplication.Engine.Log(wixLogLevel, message);
        }
    }
}
