using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Connection test shared by the destinations: opens the connection as a backup would (which
    /// sets, and where needed creates, the job folder), stores a small file there, deletes it and
    /// closes the connection. One test per destination runs at a time.
    /// </summary>
    public abstract class TestBase : ITest
    {
        public const string PathParameter = "path";

        /// <summary>Name of the file a test writes to check that a folder can be written.</summary>
        public const string TestFileName = "DorneDexTest.tmp";

        private static readonly HashSet<string> RunningTests = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        protected TestBase(IDestination destination)
        {
            Destination = destination;
        }

        public IDestination Destination { get; }

        public TestResult Run(Dictionary<string, string> parameters, IJobContext jobContext)
        {
            var log = Log;
            log.Debug("{0}. Begin. Destination: \"{1}\"; Parameters: \"{2}\".", nameof(Run), Destination,
                parameters == null ? string.Empty : string.Join("; ", parameters.Select(p => p.Key + "=" + p.Value)));

            string key = GetTestKey();
            lock (RunningTests)
            {
                if (!RunningTests.Add(key))
                {
                    log.Warn("{0}. A test of the destination is already running. Key: \"{1}\".", nameof(Run), key);
                    return new TestResult(TestStatus.Busy, string.Format(Strings.Dst_TestBusyError1 ?? "{0}", Destination.Name));
                }
            }

            TestResult result;
            try
            {
                Destination.JobContext = jobContext;

                // The folder to test is the job's folder; destinations that keep their folder in
                // the configuration (Folder) get it from there.
                string path;
                if (parameters != null && parameters.TryGetValue(PathParameter, out path) && Destination.JobDestinationInfo != null)
                {
                    Destination.JobDestinationInfo.Path = path;
                }

                result = DoRun(parameters);
            }
            catch (Exception exception)
            {
                log.Error(exception, nameof(Run));
                result = new TestResult(TestStatus.Failed, GetMessage(exception), exception);
            }
            finally
            {
                lock (RunningTests)
                {
                    RunningTests.Remove(key);
                }
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(Run), result);
            return result;
        }

        /// <summary>
        /// The test itself; an exception thrown here makes a failed result.
        /// </summary>
        protected virtual TestResult DoRun(Dictionary<string, string> parameters)
        {
            IConnection connection = Destination.Connection;
            connection.Open();
            try
            {
                IFileHandler handler = Destination.FileHandler;
                IDestinationFolderInfo folder = handler.CurrentFolder;
                if (folder == null)
                {
                    throw new InvalidOperationException(Strings.Dst_CurrentFolderNullError ?? "The current folder is not set.");
                }

                CheckWrite(handler, folder);

                var data = new Dictionary<string, string> { { PathParameter, folder.Path ?? string.Empty } };
                return new TestResult(TestStatus.Ok, string.Empty, null, data);
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Stores a small file in the folder and deletes it again, so a folder that can be listed
        /// but not written fails the test.
        /// </summary>
        protected virtual void CheckWrite(IFileHandler handler, IDestinationFolderInfo folder)
        {
            string tempFolder = Destination.JobContext?.TempFolder;
            if (string.IsNullOrEmpty(tempFolder) || !Directory.Exists(tempFolder))
            {
                tempFolder = Path.GetTempPath();
            }

            var localFile = new FileInfo(Path.Combine(tempFolder, "DorneDexTest_" + Guid.NewGuid().ToString("N") + ".tmp"));
            File.WriteAllText(localFile.FullName, "DorneDex destination test " + DateTime.UtcNow.ToString("o"));
            try
            {
                IDestinationFileInfo remoteFile = handler.UploadFile(folder, new LocalFileInfo(localFile), localFile.Name);
                if (remoteFile == null)
                {
                    throw new InvalidOperationException($"The test file \"{localFile.Name}\" was not stored in \"{folder.Path}\".");
                }
                handler.DeleteFile(remoteFile);
            }
            finally
            {
                localFile.Refresh();
                if (localFile.Exists)
                {
                    localFile.Delete();
                }
            }
        }

        private string GetTestKey()
        {
            IConfiguration configuration = Destination.Configuration;
            return configuration.DestinationTypeId + ":" + (configuration.Id?.ToString() ?? configuration.Name ?? string.Empty);
        }

        private static string GetMessage(Exception exception)
        {
            var messages = new List<string>();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (!string.IsNullOrEmpty(e.Message) && !messages.Contains(e.Message))
                {
                    messages.Add(e.Message);
                }
            }
            return string.Join(" ", messages);
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
