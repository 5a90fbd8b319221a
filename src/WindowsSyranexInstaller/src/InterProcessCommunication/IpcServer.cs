using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;

namespace InterProcessCommunication
{
    /// <summary>
    /// The installer's end of the pipe to DriverInstallElevatedProcess.exe. Each message is one line
    /// of fields separated by a tab (shown here as |), numbers in the invariant culture, booleans
    /// as True/False:
    ///   client to server: Progress|percentWhole|stepTimeInMilliseconds
    ///                     Analytics|eventName|eventValue
    ///                     Finished|succeeded|errorCode|logFileProduced|logFileName|errorMessage
    ///   server to client: ProgressUpdateComplete, the answer the client waits for after a Progress.
    /// The events are raised on the reading thread.
    /// </summary>
    public class IpcServer
    {
        public event ProgressUpdateEventHandler ProgressUpdate;
        public event ClientProcessFinishedEventHandler ClientProcessFinished;
        public event AnalyticsUpdateEventHandler AnalyticsUpdate;

        ILogger logger = null;
        NamedPipeServerStream pipe = null;
        StreamWriter writer = null;

        public IpcServer(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Opens the pipe and returns at once; a background thread waits for the client, which may
        /// already be trying to connect, and reads its messages until it closes the pipe.
        /// </summary>
        public void StartIpcServer(string pipeName)
        {
            // Asynchronous, so that on Windows an answer can be written while the reading thread
            // is blocked on the same pipe.
            pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

            NamedPipeServerStream serverPipe = pipe;
            Thread readThread = new Thread(() => ReadMessages(serverPipe));
            readThread.IsBackground = true;
            readThread.Start();
        }

        public void SendProgressUpdateComplete()
        {
            writer.WriteLine("ProgressUpdateComplete");
        }

        public void CloseIpcServer()
        {
            pipe?.Dispose();
            pipe = null;
        }

        void ReadMessages(NamedPipeServerStream pipe)
        {
            bool finished = false;
            string failure = "The client process closed the pipe without reporting.";

            try
            {
                pipe.WaitForConnection();
                writer = new StreamWriter(pipe) { AutoFlush = true };
                StreamReader reader = new StreamReader(pipe);

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split('\t');

                    if (fields[0] == "Progress")
                    {
                        ProgressUpdate?.Invoke(this, new ProgressUpdateEventEventArgs
                        {
                            PercentWhole = double.Parse(fields[1], CultureInfo.InvariantCulture),
                            StepTimeInMilliseconds = double.Parse(fields[2], CultureInfo.InvariantCulture)
                        });
                    }
                    else if (fields[0] == "Analytics")
                    {
                        AnalyticsUpdate?.Invoke(this, new AnalyticsUpdateEventArgs { EventName = fields[1], EventValue = fields[2] });
                    }
                    else if (fields[0] == "Finished")
                    {
                        finished = true;
                        ClientProcessFinished?.Invoke(this, new ClientProcessFinishedEventArgs
                        {
                            Succeeded = bool.Parse(fields[1]),
                            ErrorCode = int.Parse(fields[2], CultureInfo.InvariantCulture),
                            LogFileProduced = bool.Parse(fields[3]),
                            LogFileName = fields[4],
                            ErrorMessage = fields[5]
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // CloseIpcServer, while this thread still waits, ends here too.
                logger?.Log(LogLevel.Analytic, "IPC server stopped reading: " + ex.Message);
                failure = ex.Message;
            }

            // A client that goes away without its Finished message has failed; the callers wait
            // for this event.
            if (!finished)
            {
                ClientProcessFinished?.Invoke(this, new ClientProcessFinishedEventArgs { Succeeded = false, ErrorCode = -1, ErrorMessage = failure });
            }
        }
    }
}
