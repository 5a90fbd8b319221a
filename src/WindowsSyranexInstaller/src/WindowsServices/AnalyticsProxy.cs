using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace WindowsServices
{
    /// <summary>
    /// Where the analytics files lie, and the grant that lets every run of the installer write them.
    /// </summary>
    public static class AnalyticsProxy
    {
        // Client id on line one, consent on line two.
        public const string GuidFileName = "UserGuid.txt";

        public static string GetNextGenProgramDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syranex");
        }

        // Grants the current user Modify on the file. Where the file system has no Windows ACLs the
        // file is left as it is.
        public static void AddUserToFilePermissions(string path)
        {
            try
            {
                FileSecurity fileSecurity = File.GetAccessControl(path);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().Name, FileSystemRights.Modify, AccessControlType.Allow));
                File.SetAccessControl(path, fileSecurity);
            }
            catch (PlatformNotSupportedException)
            {
            }
        }
    }
}
