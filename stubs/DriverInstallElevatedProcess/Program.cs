// Stand-in for DriverInstallElevatedProcess.exe, the elevated program that installs the printer
// driver into Windows' driver store (and removes it, and collects a support report). That program
// commands the operating system and its devices and is not rebuilt here. This one only speaks its
// part of the installer's pipe protocol (see InterProcessCommunication.IpcServer):
//   -install -driver=NAME    sends a few Progress messages, waiting for each answer, then Finished
//   -uninstall -driver=NAME  Finished only (the silent uninstall never answers a Progress)
//   -diagnostic              zips the installer logs found in the temp folder (its file log, the
//                            environment log and the Burn log that WixLogger writes to) into
//                            %TEMP%\SyranexDriverDiagnostics\Syranex_Support_<timestamp>.zip, then
//                            Finished; with no log found no zip is made and it reports failure
// Its own log, SyranexCustomElevatedProcessLog.txt in the temp folder, is merged by the installer.
using System;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;

class Program
{
    static readonly string logFile = Path.Combine(Path.GetTempPath(), "SyranexCustomElevatedProcessLog.txt");

    static void Log(string level, string text)
    {
        File.AppendAllText(logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, text, Environment.NewLine));
    }

    static int Main(string[] args)
    {
        Log("Info", "Started with: " + string.Join(" ", args));
        string driver = args.Where(arg => arg.StartsWith("-driver=")).Select(arg => arg.Substring(8)).FirstOrDefault();
        bool succeeded = true;
        string error = "";

        using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "InstallPipe", PipeDirection.InOut, PipeOptions.Asynchronous))
        {
            pipe.Connect();
            StreamReader reader = new StreamReader(pipe);
            StreamWriter writer = new StreamWriter(pipe) { AutoFlush = true };

            if (args.Contains("-install"))
            {
                foreach (int percent in new[] { 25, 50, 75, 100 })
                {
                    writer.WriteLine("Progress\t{0}\t20", percent);
                    reader.ReadLine();
                }
                Log("Info", "Driver installed: " + driver);
            }
            else if (args.Contains("-uninstall"))
            {
                Log("Info", "Driver uninstalled: " + driver);
            }
            else if (args.Contains("-diagnostic"))
            {
                string[] logs = new[] { "SyranexDriverInstallerLog.txt", "EnvironmentManager.log", "Burn.log" }
                    .Select(name => Path.Combine(Path.GetTempPath(), name)).Where(File.Exists).ToArray();

                if (logs.Length > 0)
                {
                    string folder = Path.Combine(Path.GetTempPath(), "SyranexDriverDiagnostics");
                    Directory.CreateDirectory(folder);
                    string zipName = Path.Combine(folder, string.Format("Syranex_Support_{0:yyyyMMdd_HHmmss}.zip", DateTime.Now));
                    using (ZipArchive zip = ZipFile.Open(zipName, ZipArchiveMode.Create))
                    {
                        foreach (string log in logs)
                        {
                            zip.CreateEntryFromFile(log, Path.GetFileName(log));
                        }
                    }
                    Log("Info", "Support report written: " + zipName);
                }
                else
                {
                    succeeded = false;
                    error = "No installer log found.";
                    Log("Error", error);
                }
            }

            writer.WriteLine("Finished\t{0}\t{1}\tTrue\t{2}\t{3}", succeeded, succeeded ? 0 : 1, logFile, error);
        }

        return succeeded ? 0 : 1;
    }
}
