/*
 * Packs a file or folder into archive volumes inside a per-session folder under the system temp
 * path, sends each volume to a web service in fixed-size chunks, and can then remove that folder.
 * CompressAndUpload runs the whole path: Compress creates the session folder and fills it,
 * UploadFilesToServer reads the returned volumes, and DeleteUploadSessionFolder clears it
 * afterwards. The temp path and the session id are the only state these methods share; each method
 * rebuilds the same `<temp>\tortevik.net\<sessionId>` path from them. Archive format and upload
 * route are picked at call time, from whether 7-Zip is installed and whether the context is local.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Compression;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Logging;
using Net.Tortevik.DorneDex.Web.Client.Model;
using Net.Tortevik.DorneDex.Web.Client.PrinoraAppError;
using Net.Tortevik.DorneDex.Defs.Native;
using LogInfo = Net.Tortevik.DorneDex.Web.Client.PrinoraAppError.LogInfo;
using CompressionInfo = Net.Tortevik.DorneDex.Job.Business.Common.Job.CompressionInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging
{
    public static class FileMovedHandler
    {
        /// <summary>
        /// Размер томов архива логов (5Mb)
        /// </summary>
        private const int ArchiveVolumeSize = 5242880;

        /// <summary>
        /// Размер файла при загрузке на сервер (1Mb)
        /// </summary>
        private const int UploadFileChunkSize = 1048576;

        #region GrantAccess

        [Obsolete("Use Net.Tortevik.DorneDex.Defs.Native.Win32.SetFullControlPermissionsToEveryone instead", true)]
        public static void GrantAccess(string fullPath)
        {
            var log = Log;

            log.Debug("{0}. Begin. Path: \"{1}\".", nameof(GrantAccess), fullPath);

            try
            {
                var dInfo = new DirectoryInfo(fullPath);

                var dSecurity = dInfo.GetAccessControl();

                dSecurity.AddAccessRule(
                    new System.Security.AccessControl.FileSystemAccessRule(
                        new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                        System.Security.AccessControl.FileSystemRights.FullControl,
                        System.Security.AccessControl.InheritanceFlags.ObjectInherit |
                            System.Security.AccessControl.InheritanceFlags.ContainerInherit,
                        System.Security.AccessControl.PropagationFlags.NoPropagateInherit,
                        System.Security.AccessControl.AccessControlType.Allow));

                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(GrantAccess));
            }

            log.Debug("{0}. Return.", nameof(GrantAccess));
        }

        #endregion

        #region DeleteUploadSessionFolder

        /// <summary>
        /// The path is resolved with creation turned off, so deleting a session that never existed
        /// does not create the temp folder first. The delete is recursive. Errors inside the try
        /// are logged and swallowed, but a null sessionId makes Path.Combine throw before the try
        /// and reaches the caller.
        /// </summary>
        public static void DeleteUploadSessionFolder(string sessionId)
        {
            var log = Log;

            log.Debug("{0}. Begin. SessionId: \"{1}\".", nameof(DeleteUploadSessionFolder), sessionId);

            var sessionFolder = GetUploadSessionFolder(sessionId, false);

            try
            {
                if (Directory.Exists(sessionFolder))
                {
                    log.Debug("{0}. Delete folder. Path: \"{1}\".", nameof(DeleteUploadSessionFolder), sessionFolder);
                    Directory.Delete(sessionFolder, true);
                }
                else
                {
                    log.Debug("{0}. The folder does not exist. Path: \"{1}\".", nameof(DeleteUploadSessionFolder), sessionFolder);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DeleteUploadSessionFolder));
            }

            log.Debug("{0}. Return.", nameof(DeleteUploadSessionFolder));
        }

        #endregion

        #region GetUploadSessionFolder

        /// <summary>
        /// Example: sessionId "abc" gives `&lt;temp&gt;\tortevik.net\abc`. With createIfNotExists
        /// true, both levels are created when missing. With false, the path is only computed.
        /// </summary>
        public static string GetUploadSessionFolder(string sessionId, bool createIfNotExists = true)
        {
            var sessionFolder = Path.Combine(GetTempFolder(createIfNotExists), sessionId);
            if (createIfNotExists && !Directory.Exists(sessionFolder))
            {
                Directory.CreateDirectory(sessionFolder);
            }
            return sessionFolder;
        }

        #endregion

        #region GetTempFolder

        /// <summary>
        /// Failures are logged and then rethrown, so callers such as Compress stop instead of
        /// writing to a missing folder.
        /// </summary>
        private static string GetTempFolder(bool createIfNotExists = true)
        {
            var log = Log;

            try
            {
                var tempFolder = Path.Combine(Path.GetTempPath(), "tortevik.net");

                if (createIfNotExists && !Directory.Exists(tempFolder))
                {
                    log.Debug("{0}. Create folder. Path: \"{1}\".", nameof(GetTempFolder), tempFolder);
                    Directory.CreateDirectory(tempFolder);
                }

                return tempFolder;
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(GetTempFolder));
                throw;
            }
        }

        #endregion

        #region GetArchiveFileName

        /// <summary>
        /// When the path ends in a separator, GetFileName returns an empty string, so the last
        /// folder name is used instead. For example, "C:\Logs\App\" gives "App" and then "App.7z".
        /// ChangeExtension replaces any existing extension, so "app.log" gives "app.zip" and a
        /// folder named "my.logs" gives "my.7z".
        /// </summary>
        private static string GetArchiveFileName(string path, ArchiveMethod archiveMethod)
        {
            var logFileName = Path.GetFileName(path);
            if (String.IsNullOrEmpty(logFileName))
            {
                logFileName = Path.GetFileName(Path.GetDirectoryName(path));
            }

            var extension = archiveMethod == ArchiveMethod.M7Zip ? ".7z" : ".zip";

            logFileName = Path.ChangeExtension(logFileName, extension);

            return logFileName;
        }

        #endregion

        #region UploadFilesToServer

        /// <summary>
        /// Files are sent one after another and the chunks of each file in order. There is no catch
        /// here, so an exception from a read or from an upload call stops the remaining chunks and
        /// files and reaches the caller.
        /// </summary>
        public static void UploadFilesToServer(ServiceContext serviceContext, IEnumerable<FileInfo> filesToUpload, string sessionId)
        {           
            foreach (var file in filesToUpload)
            {
                using (var fs = file.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // One buffer is allocated per file and refilled by every Read of that file.
                    var buffer = new byte[UploadFileChunkSize];

                    // Loop through the whole file
                    int bytesRead;
                    while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // A full chunk is sent as the shared buffer itself, and the next Read
                        // writes over that same array.
                        var chunkContent = buffer;

                        // A short read, usually the last one, is copied into an array of exactly
                        // bytesRead bytes so the bytes left over from the previous chunk are not
                        // sent. Example: a 524,288-byte tail goes out as a 524,288-byte array.
                        if (bytesRead != buffer.Length)
                        {
                            chunkContent = new byte[bytesRead];
                            Array.Copy(buffer, chunkContent, bytesRead);
                        }

                        // The two routes identify the agent differently: the local route uses the
                        // AgentGuid that PrinoraApiInvoke supplies, and the other route uses the
                        // AgentKey held in the service context.
                        if (serviceContext.IsLocal)
                        {
                            // Заливка файла с локального компа
                            PrinoraAgentKeyHandler.PrinoraApiInvoke(serviceContext, ServiceProvider.CreatePrinoraAppErrorClient, (AppErrorClient client, global::Net.Tortevik.DorneDex.Defs.Model.AgentIdentificator identificator) =>
                            {
                                // Only the file's name is sent, not its directory; together with
                                // the session id it labels the chunk.
                                var fileChunkInfo = new LogInfo
                                {
                                    SessionId = sessionId,
                                    FileName = file.Name,
                                    FileStream = chunkContent
                                };

                                return client.UploadNlog(identificator.AgentGuid, fileChunkInfo);
                            });
                        }
                        else
                        {
                            // Заливка файла с удаленного компа
                            WcfExtensions.UsingA<LoggingClient>(ServiceProvider.CreateLoggingClient, client =>
                            {
                                var chunkData = new FileChunkInfoDto
                                {
                                    SessionId = sessionId,
                                    FileName = file.Name,
                                    ChunkContent = chunkContent
                                };

                                client.UploadFileChunk(serviceContext.AgentIdentificator.AgentKey, chunkData);
                            }, true, 3);
                        }
                    }
                }
            }
        }

        #endregion

        #region Compress

        /// <summary>
        /// Creates the session folder if needed and writes the archive there, named after the
        /// source. A default cancellation token and a default ArchiveAbout are passed, and the
        /// include and exclude lists are forwarded unchanged, null by default. Errors are logged
        /// and rethrown.
        /// </summary>
        public static FileInfo[] Compress(string pathToFile, string sessionId, IEnumerable<string> includeFiles = null, IEnumerable<string> excludeFiles = null)
        {
            var log = Log;

            log.Debug("{0}. Begin. LogPath: \"{1}\"; SessionId: \"{2}\".", nameof(Compress), pathToFile, sessionId);

            FileInfo[] result;

            try
            {
                var compressionUnit = new CompressionInfo
                {
                    Priority = CompressionPriority.High
                };

                // Uses 7-Zip when it is installed; otherwise it falls back to the internal engine.
                compressionUnit.Engine = Zip7ArchiverHandler.Is7ZipInstalled
                    ? ArchiveEngine.E7Zip
                    : ArchiveEngine.EInternal;
                // The method is tied to the engine, and GetArchiveFileName picks the extension
                // from it: 7-Zip gives ".7z" and the internal engine gives ".zip".
                compressionUnit.Method = compressionUnit.Engine == ArchiveEngine.E7Zip ? ArchiveMethod.M7Zip : ArchiveMethod.MZip;

                var compressedFileName = GetArchiveFileName(pathToFile, compressionUnit.Method);
                var outputPathToFile = Path.Combine(GetUploadSessionFolder(sessionId), compressedFileName);

                result = BaseArchiverHandler.CreateInstance(compressionUnit.Engine).Compress(pathToFile, compressionUnit, outputPathToFile, ArchiveVolumeSize, default(System.Threading.CancellationToken), default(ArchiveAbout), includeFiles, excludeFiles);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(Compress));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(Compress), result);

            return result;
        }

        #endregion

        #region CompressAndUpload

        /// <summary>
        /// Compresses the folder into the upload session's folder, sends the volumes to the web
        /// service under the session id, and always removes the session's folder afterwards.
        /// </summary>
        public static void CompressAndUpload(ServiceContext serviceContext, string pathToFile, string sessionId)
        {
            // The finally block clears the session folder whether compression or upload failed.
            // Because the delete swallows errors inside its own try, the original exception keeps
            // propagating.
            try
            {
                UploadFilesToServer(serviceContext, Compress(pathToFile, sessionId), sessionId);
            }
            finally
            {
                DeleteUploadSessionFolder(sessionId);
            }
        }

        #endregion

        #region Log

        /// <summary>
        /// Every read of this property calls GetCurrentClassLogger again, so each method reads it
        /// once into a local variable.
        /// </summary>
        private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }

        #endregion
    }
}
