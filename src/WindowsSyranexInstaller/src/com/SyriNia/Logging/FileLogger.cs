using System;
using System.IO;

namespace WindowsSyranexInstaller.src.com.SyriNia.Logging
{
    /// <summary>
    /// Appends "date time [Level] message" lines to a file; a relative name lies in the temp folder.
    /// </summary>
    public class FileLogger : ILogger
    {
        private readonly string fileName;
        private readonly object fileLock = new object();

        public FileLogger(string fileName)
        {
            this.fileName = Path.Combine(Path.GetTempPath(), fileName);
        }

        public void Log(LogLevel level, string message)
        {
            lock (fileLock)
            {
                File.AppendAllText(fileName, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
