/*
 * Adapts the installer's ILogger to the WiX bootstrapper engine log, tagging each message with the
 * installer's own level, e.g. "[ERROR] text".
 */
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
            // Every message is written at the engine's Standard level whatever its tag; the
            // engine's LogLevel is fully qualified because the parameter's LogLevel is a different
            // type.
            this.CustomBootstrapperApplication.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, $"[{level}] {message}");
        }
    }
}
