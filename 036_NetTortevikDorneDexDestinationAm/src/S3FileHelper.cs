/*
 * Static helpers that carry out file and folder operations on an S3 bucket through the client held
 * by the destination's S3Connection. They probe for and create folder marker objects, upload,
 * download, look up, delete and list objects. Uploads branch on the configuration type into an
 * Amazon path and an S3-compatible path. Each path sends a file either in one PutObject or as a
 * multipart upload driven by a TaskQueue, then polls GetFileInfo until the object's metadata is
 * visible or the timeout elapses. The operations read bucket, client and job settings from the
 * fileHandler's Destination. Most AmazonS3Exception failures are wrapped in DestinationException
 * with an operation-specific error code, while NotFound becomes null, an ignored delete or an
 * ended listing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.Ext;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using NLog;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Security;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Tools.Timeouts;
using Net.Tortevik.DorneDex.Provider.Context;
using ProductInfo = Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Net.Tortevik.DorneDex.Tools.Task;
using TaskTools = Net.Tortevik.DorneDex.Tools.Task.TaskTools;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
  /// <summary>
  /// Содержит реализацию команды работы с файлами.
  /// </summary>
  public static class S3FileHelper
  {
    /// <summary>
    /// Gets folder info by path.
    /// </summary>
    /// <param name="fileHandler"></param>
    /// <param name="path">Folder path. Note. Do not terminate path by delimiter</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"><paramref name="fileHandler"/> is null.</exception>
    public static S3FolderInfo GetFolderByPath(S3FileHandler fileHandler, string path)
    {
      // The handler is checked before the path, so a null handler throws even when the path is
      // empty.
      if (fileHandler == null)
        throw new ArgumentNullException("fileHandler");

      // Callers cannot tell the root from a missing folder, because both come back as null and no
      // request is made for an empty path.
      if (String.IsNullOrEmpty(path)) //Root folder does not exists
        return null;

      var log = Log;

      log.Debug("{0}. Begin. Path: \"{1}\".", "GetFolderByPath", path);

      // These are "as" casts, so a destination whose connection or configuration is of another
      // type yields null here and fails at the first member access below.
      var connection = fileHandler.Destination.Connection as S3Connection;
      var config = fileHandler.Destination.Configuration as IS3Configuration;

      // Folder keys always end with a delimiter. With a '/' delimiter, "backups/daily" becomes
      // "backups/daily/", which is the same key CreateFolderByPath writes for its marker object.
      path = FixFolderPath(fileHandler, path);

      S3FolderInfo info;

      // A folder exists only if a marker object with exactly this key exists. Files that merely
      // share the prefix do not make the metadata request succeed.
      var request = new GetObjectMetadataRequest
      {
        BucketName = config.BucketName,
        Key = path
      };

      try
      {
        var response = connection.S3Transfer.S3Client.GetObjectMetadata(request);
        var metadata = response.Metadata;

        info = new S3FolderInfo(path, response);
      }
      catch (AmazonS3Exception exception)
      {
        // Only NotFound is treated as "no folder" and returns null. Any other S3 status becomes a
        // DestinationException coded GetFolders.
        if (exception.StatusCode == HttpStatusCode.NotFound)
        {
          log.Debug("{0}. Not found. Creating default instance...", "GetFolderByPath");

          info = null;
        }
        else
        {
          log.Error(exception, "GetFolderByPath");

          throw new DestinationException(
            MessageResource.CreateDestinationExceptionInfo(fileHandler.Destination.Configuration.DestinationTypeId, (int)DestinationError.GetFolders, (int)DestinationErrorCategory.Destination),
            string.Format(Strings.Dst_DestinationErrorMessage1, fileHandler.Destination.Name),
            exception,
            false);
        }
      }
      catch (Exception exception)
      {
        // Exceptions that are not from S3 are logged and rethrown unchanged.
        log.Error(exception, "GetFolderByPath");

        throw;
      }

      log.Debug("{0}. Return: \"{1}\".", "GetFolderByPath", info);

      return info;
    }

    /// <summary>
    /// Creates folder by path.
    /// </summary>
    /// <param name="fileHandler"></param>
    /// <param name="path">Folder path.</param>
    public static S3FolderInfo CreateFolderByPath(S3FileHandler fileHandler, string path)
    {
      // These checks mirror GetFolderByPath. The empty path returns null, so the root is never
      // created as an object.
      if (fileHandler == null)
        throw new ArgumentNullException("fileHandler");

      if (String.IsNullOrEmpty(path)) //Root folder does not exists
        return null;

      var connection = fileHandler.Destination.Connection as S3Connection;
      var config = fileHandler.Destination.Configuration as IS3Configuration;

      // The same normalization as in GetFolderByPath is applied, so a folder created here is found
      // by a later GetFolderByPath call with the same path.
      path = FixFolderPath(fileHandler, path);

      // A folder is stored as a zero-length object whose key ends with the delimiter. The
      // Content-MD5 of the empty body lets the server check what it received.
      var request = new PutObjectRequest
      {
        BucketName = config.BucketName,
        Key = path,
        ContentBody = String.Empty,
        MD5Digest = GetMD5(String.Empty)
      };
      // A storage class is applied only for the Amazon configuration type. S3-compatible
      // configurations leave it at the service default.
      if (config is S3Configuration)
      {
        request.StorageClass = ((S3Configuration)config).GetStorageClass();
      }

      try
      {
        connection.S3Transfer.S3Client.PutObject(request);
      }
      catch (AmazonS3Exception exception)
      {
        // Only AmazonS3Exception is wrapped, with code CreateFolder. Any other exception leaves
        // this method as thrown and is not logged here.
        throw new DestinationException(
          MessageResource.CreateDestinationExceptionInfo(fileHandler.Destination.Configuration.DestinationTypeId, (int)DestinationError.CreateFolder, (int)DestinationErrorCategory.Destination),
          string.Format(Strings.Dst_DestinationErrorMessage1, fileHandler.Destination.Name),
          exception,
          false);
      }

      // The timestamps come from the local clock at return time, not from the server, because the
      // object is not read back.
      return new S3FolderInfo(path, new S3FolderAttributes() { CreatedDateTime = DateTime.Now, UpdatedDateTime = DateTime.Now });
    }

    /// <summary>
    /// Вычисляет md5-значение для заданного текста.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <remarks>
    /// Не должен поддерживать политику FIPS.
    /// </remarks>
    private static string GetMD5(string value)
    {
      // The text is written through a StreamWriter into memory and hashed from there. The digest
      // is returned in Base64, the form the Content-MD5 header uses.
      using (var md5 = CustomMD5.Create())
      using (var stream = new MemoryStream())
      using (var writer = new StreamWriter(stream))
      {
        writer.Write(value);
        // The stream is rewound so that ComputeHash reads from its start.
        stream.Position = 0;

        return Convert.ToBase64String(md5.ComputeHash(stream));
      }
    }

    /// <summary>
    /// An empty path is returned unchanged. Otherwise a delimiter is appended only when the last
    /// character is not already one of the PathSeparators, so "a/b/" stays as it is and "a/b" gains
    /// one.
    /// </summary>
    private static string FixFolderPath(S3FileHandler fileHandler, string path)
    {
      if (String.IsNullOrEmpty(path))
        return path;

      return S3FileHandler.PathSeparators.Contains(path.Last())
        ? path
        : path + fileHandler.RemotePathDelimiter;
    }

    /// <summary>
    /// Выполняет копирование файла в удаленный каталог
    /// </summary>
    /// <param name="fileInfo">Информация о копируемом файле.</param>
    /// <param name="fileHandler">Файловый обработчик.</param>
    /// <param name="folder">Целевая папка назначения (место куда копируется файл).</param>
    /// <param name="remoteFileName">Имя файла в целевой папке назначения. В случае, если файл уже существует - он будет перезаписан.</param>
    /// <param name="progress">Обработчик оповещения о прогрессе выполнения копирования.</param>
    /// <param name="cancellationToken">
    /// Токен, с помощью которого осуществляется проверка состояния задачи,
    /// получения уведомления о запросе нотификации о состоянии и получения уведомления об отмене задания.
    /// </param>
    /// <returns>Информация о файле, к которому относится команда или null, если операция не выполнена.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="fileInfo"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="fileHandler"/> is null.</exception>
    /// <exception cref="DestinationException">Ошибка при загрузке файла на удаленный ресурс.</exception>
    public static S3FileInfo UploadFile(LocalFileInfo fileInfo, S3FileHandler fileHandler, S3FolderInfo folder, string remoteFileName, Action<IDestinationFolderInfo, LocalFileInfo, long> progress, CancellationToken cancellationToken)
    {
      // This is a thin entry point. All checks and the choice of upload path happen in
      // UploadFileImpl.
      return UploadFileImpl(fileInfo, fileHandler, folder, remoteFileName, progress, cancellationToken);
    }

    /// <summary>
    /// Загружает файл в назначение.
    /// </summary>
    /// <param name="fileInfo"></param>
    /// <param name="fileHandler"></param>
    /// <param name="folder"></param>
    /// <param name="remoteFileName"></param>
    /// <param name="progress"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private static S3FileInfo UploadFileImpl(LocalFileInfo fileInfo, S3FileHandler fileHandler, S3FolderInfo folder, string remoteFileName, Action<IDestinationFolderInfo, LocalFileInfo, long> progress, CancellationToken cancellationToken)
    {
      // Every configuration that is not S3CompatibleConfiguration takes the Amazon path, which
      // then casts it to S3Configuration.
      if (!(fileHandler.Destination.Configuration is S3CompatibleConfiguration))
      {
        return AmazonS3UploadFileImpl(fileInfo, fileHandler, folder, remoteFileName, progress, cancellationToken);
      }
      else
      {
        return S3CompatibleUploadFileImpl(fileInfo, fileHandler, folder, remoteFileName, progress, cancellationToken);
      }
    }

    /// <summary>
    /// Загружает файл в назначение (AmazonS3).
    /// </summary>
    /// <param name="fileInfo"></param>
    /// <param name="fileHandler"></param>
    /// <param name="folder"></param>
    /// <param name="remoteFileName"></param>
    /// <param name="progress"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private static S3FileInfo AmazonS3UploadFileImpl(LocalFileInfo fileInfo, S3FileHandler fileHandler, S3FolderInfo folder, string remoteFileName, Action<IDestinationFolderInfo, LocalFileInfo, long> progress, CancellationToken cancellationToken)
    {
      // Null checks live in each upload branch, not in UploadFile, so both branches enforce them.
      if (fileInfo == null)
        throw new ArgumentNullException("fileInfo");

      if (fileHandler == null)
        throw new ArgumentNullException("fileHandler");

      var log = Log;

      log.Debug("{0}. Begin. File: \"{1}\".", "AmazonS3UploadFileImpl", fileInfo.FileInfo.FullName);

      var connection = fileHandler.Destination.Connection as S3Connection;
      var config = fileHandler.Destination.Configuration as S3Configuration;

      // The chunk size is computed before branching because it also serves as the threshold for a
      // single-request upload.
      var chunkSize = GetChunkSize(fileHandler, fileInfo);

      // The key is the folder path combined with the file name, or the bare name when the folder
      // is null, converted by ToRemotePath. GetFileInfo builds the same key, so the polling below
      // looks up exactly this object.
      var key = fileHandler.ToRemotePath(folder != null ? fileHandler.Combine(folder.Path, remoteFileName) : remoteFileName);

      // An empty setting selects the default encryption method. Otherwise the configured name is
      // looked up.
      var serverSideEncryptionMethod = string.IsNullOrEmpty(config.ServerSideEncryptionMethod)
        ? S3ServerSideEncryptionMethods.GetDefaultEncryptionMethod()
        : S3ServerSideEncryptionMethods.FindValue(config.ServerSideEncryptionMethod);

      var jobDestInfo = fileHandler.Destination.JobDestinationInfo as IS3JobDestination;

      // With one thread, GetTimeout only replaces a non-positive value with 600 seconds. This
      // timeout bounds both the PUT request and the visibility polling after the upload.
      var timeout = GetTimeout(jobDestInfo?.Timeout ?? S3JobDestinationInfo.DefaultTimeout, 1);
      // The read/write timeout does not go through GetTimeout, so it gets no 600-second fallback
      // for non-positive values.
      var readWriteTimeout = TimeSpan.FromSeconds(jobDestInfo?.ReadWriteTimeout ?? S3JobDestinationInfo.DefaultReadWriteTimeout);

      S3FileInfo newFileInfo = null;

      // A file whose length equals the chunk size still goes in one request. Since GetChunkSize
      // never returns less than 16 MiB, every file under 16 MiB takes this branch.
      if (fileInfo.Length <= chunkSize)
      {
        // The MD5 from LocalFileInfo is sent as Content-MD5, so the server can reject a body that
        // arrived altered.
        var request = new PutObjectRequest
        {
          BucketName = config.BucketName,
          FilePath = fileInfo.FileInfo.FullName,
          Key = key,
          StorageClass = config.GetStorageClass(),
          ServerSideEncryptionMethod = serverSideEncryptionMethod,
          MD5Digest = fileInfo.MD5Hash,
          Timeout = timeout,
          ReadWriteTimeout = readWriteTimeout
        };

        log.Debug("{0}. Uploading file with a single request... BucketName: \"{1}\"; FilePath: \"{2}\"; Key: \"{3}\"; Timeout: \"{4}\"; ReadWriteTimeout: \"{5}\"; ServerSideEncryptionMethod: \"{6}\"; MD5Digest: \"{7}\"; StorageClass: \"{8}\".", "AmazonS3UploadFileImpl", request.BucketName, request.FilePath, request.Key, request.Timeout, request.ReadWriteTimeout, request.ServerSideEncryptionMethod, request.MD5Digest, request.StorageClass);

        try
        {
          // The lambda below catches everything, so the task itself ends normally. Its failure is
          // passed out through this captured variable instead.
          Exception putObjectException = null;

          // The synchronous PutObject runs on a separate task so that Wait(cancellationToken) can
          // throw OperationCanceledException as soon as cancellation is requested. The PUT itself
          // receives no token and may keep running. The client is passed in as the task's state
          // object.
          Task.Factory.StartNew((x) => {
            try
            {
              log.Debug("{0}. S3 put object.", "AmazonS3UploadFileImpl");

              var s3Client = x as IAmazonS3;
              TaskTools.TryWithSystemImpersonalization(() =>
              {
                return s3Client.PutObject(request);
              }, typeof(UnauthorizedAccessException));
            }
            catch (Exception ex)
            {
              log.Error(ex, "{0}. S3 put error failed.", "AmazonS3UploadFileImpl");

              putObjectException = ex;
            }
          }, connection.S3Transfer.S3Client, cancellationToken).Wait(cancellationToken);

          log.Debug("{0}. S3 put task finished", "AmazonS3UploadFileImpl");

          // Cancellation is checked again after the wait, so a cancellation that races with
          // completion still stops the method before any result is reported.
          cancellationToken.ThrowIfCancellationRequested();

          // Rethrowing here sends an AmazonS3Exception into the wrapping catch below. Other
          // exception types reach the caller as they are.
          if (putObjectException != null)
            throw putObjectException;
        }
        catch (OperationCanceledException exception)
        {
          // Cancellation is logged and propagated without wrapping, so callers can tell it apart
          // from upload failures.
          log.Error(exception, "AmazonS3UploadFileImpl");
          throw;
        }
        catch (AmazonS3Exception exception)
        {
          log.Error(exception, "AmazonS3UploadFileImpl");

          // The message joins the whole exception chain with " > ". The S3-compatible path uses
          // the generic destination message instead.
          throw new DestinationException(
            MessageResource.CreateDestinationExceptionInfo(fileHandler.Destination.Configuration.DestinationTypeId, (int)DestinationError.CreateFile, (int)DestinationErrorCategory.Destination),
            exception.GetFullMessage(message_separator: " > "),
            exception,
            false);
        }
      }
      else
      {
        log.Debug("{0}. Uploading the file with chunks...", "AmazonS3UploadFileImpl");

        // The Amazon path passes the configured encryption method into the multipart upload.
        UploadFileWithChunks(fileHandler, connection.S3Transfer.S3Client, fileInfo, chunkSize, folder, remoteFileName, serverSideEncryptionMethod, progress, cancellationToken);
      }

      //Ожидание отложенной фиксации файла
      var sw = Stopwatch.StartNew();
      try
      {
        // The loop polls the object's metadata once per second until it is returned or the elapsed
        // time reaches the timeout. It runs at least once, so at least one lookup happens. If the
        // object never appears, the method returns null. For example, a 600-second timeout allows
        // roughly 600 lookups.
        do
        {
          // GetFileInfo accepts a null folder, as the key built above does.
          newFileInfo = GetFileInfo(fileHandler, folder, remoteFileName);

          if (newFileInfo == null)
            Thread.Sleep(1000);
        }
        while (newFileInfo == null && sw.Elapsed < timeout);
      }
      finally
      {
        // The stopwatch is stopped even when GetFileInfo throws, for example on a non-404/403 S3
        // error.
        sw.Stop();
      }

      log.Debug("{0}. Return: \"{1}\".", "AmazonS3UploadFileImpl", newFileInfo);

      return newFileInfo;
    }

    /// <summary>
    /// Returns whether multipart concurrency is allowed and the job's concurrent-upload setting.
    /// Amazon configurations always allow it. S3-compatible ones take the flag from the
    /// configuration. Any other configuration type throws InvalidOperationException.
    /// </summary>
    private static (bool, byte) EvaluteConcurencyUpload(IConfiguration configuration, IJobDestinationInfo jobDestinationInfo)
    {
      switch (configuration)
      {
        case S3Configuration _:
          // If the job destination info is not an S3JobDestinationInfo, the "as" cast yields null
          // and the class default count is used.
          return (true, ((jobDestinationInfo as S3JobDestinationInfo)?.MaxConcurrentUploads) ?? S3JobDestinationInfo.DefaultMaxConcurrentUploads);
        case S3CompatibleConfiguration s3Configuration:
          // For S3-compatible stores both values can come from different objects. The support flag
          // is on the configuration, while the count is on the job destination info, with its own
          // default.
          return (s3Configuration.SupportConcurrentUpload, (jobDestinationInfo as S3CompatibleJobDestinationInfo)?.MaxConcurrentUploads ?? S3CompatibleJobDestinationInfo.DefaultMaxConcurrentUploads);
        default:
          throw new InvalidOperationException($"Unexpected destination configuration: \"{configuration.GetType()}\".");
      }
    }

    /// <summary>
    /// Загружает файл в назначение (S3Compatible).
    /// </summary>
    /// <param name="fileInfo"></param>
    /// <param name="fileHandler"></param>
    /// <param name="folder"></param>
    /// <param name="remoteFileName"></param>
    /// <param name="progress"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private static S3FileInfo S3CompatibleUploadFileImpl(LocalFileInfo fileInfo, S3FileHandler fileHandler, S3FolderInfo folder, string remoteFileName, Action<IDestinationFolderInfo, LocalFileInfo, long> progress, CancellationToken cancellationToken)
    {
      if (fileInfo == null)
        throw new ArgumentNullException("fileInfo");

      if (fileHandler == null)
        throw new ArgumentNullException("fileHandler");

      var log = Log;

      log.Debug("{0}. Begin. File: \"{1}\".", "S3CompatibleUploadFileImpl", fileInfo.FileInfo.FullName);

      var connection = fileHandler.Destination.Connection as S3Connection;
      var config = fileHandler.Destination.Configuration as S3CompatibleConfiguration;

      var chunkSize = GetChunkSize(fileHandler, fileInfo);

      // Only the support flag is used in this method. UploadFileWithChunks calls the evaluation
      // again for the count.
      var (supportConcurrentUpload, maxConcurrentUpload) = EvaluteConcurencyUpload(fileHandler.Destination.Configuration, fileHandler.Destination.JobDestinationInfo);

      // This key construction is the same as on the Amazon path and in GetFileInfo, so the polling
      // below finds the uploaded object.
      var key = fileHandler.ToRemotePath(folder != null ? fileHandler.Combine(folder.Path, remoteFileName) : remoteFileName);

      var jobDestInfo = fileHandler.Destination.JobDestinationInfo as IS3JobDestination;

      // The default timeout here comes from S3CompatibleJobDestinationInfo, but the read/write
      // default below still comes from S3JobDestinationInfo.
      var timeout = GetTimeout(jobDestInfo?.Timeout ?? S3CompatibleJobDestinationInfo.DefaultTimeout, 1);
      var readWriteTimeout = TimeSpan.FromSeconds(jobDestInfo?.ReadWriteTimeout ?? S3JobDestinationInfo.DefaultReadWriteTimeout);

      S3FileInfo newFileInfo = null;
      // When the store does not support concurrent upload, a file of any size goes in one PUT and
      // multipart is never used.
      if (!supportConcurrentUpload || fileInfo.Length <= chunkSize)
      {
        // Unlike the Amazon request, no storage class or encryption method is set. Payload signing
        // follows the configuration.
        var request = new PutObjectRequest
        {
          BucketName = config.BucketName,
          FilePath = fileInfo.FileInfo.FullName,
          Key = key,
          MD5Digest = fileInfo.MD5Hash,
          UseChunkEncoding = false, //Обязательно для корректной работы (даже на уровне чанков) хранилищ совместимых с API S3
          Timeout = timeout,
          ReadWriteTimeout = readWriteTimeout,
          DisablePayloadSigning = config.DisableUploadPayloadSigning
        };

        // ServerSideEncryptionMethod is logged as it stands on the request, which here is whatever
        // the SDK leaves unset.
        log.Debug("{0}. Uploading file with a single request... BucketName: \"{1}\"; FilePath: \"{2}\"; Key: \"{3}\"; Timeout: \"{4}\"; ReadWriteTimeout: \"{5}\";  ServerSideEncryptionMethod: \"{6}\"; MD5Digest: \"{7}\".", "S3CompatibleUploadFileImpl", request.BucketName, request.FilePath, request.Key, request.Timeout, request.ReadWriteTimeout, request.ServerSideEncryptionMethod, request.MD5Digest);

        try
        {
          Exception putObjectException = null;

          // This uses the same task-and-wait pattern as the Amazon path, so cancellation can
          // interrupt the wait while the synchronous PUT runs.
          Task.Factory.StartNew((x) => {
            try
            {
              log.Debug("{0}. S3 put object.", "S3CompatibleUploadFileImpl");

              var s3Client = x as IAmazonS3;
              TaskTools.TryWithSystemImpersonalization(() =>
              {
                return s3Client.PutObject(request);
              }, typeof(UnauthorizedAccessException));
            }
            catch (Exception ex)
            {
              log.Error(ex, "{0}. S3 put error.", "S3CompatibleUploadFileImpl");

              putObjectException = ex;
            }
          }, connection.S3Transfer.S3Client, cancellationToken).Wait(cancellationToken);

          log.Debug("{0}. S3 put task finished.", "S3CompatibleUploadFileImpl");

          // As on the Amazon path, a cancellation that arrives while the PUT is finishing still
          // ends the method here.
          cancellationToken.ThrowIfCancellationRequested();

          if (putObjectException != null)
            throw putObjectException;
        }
        catch (OperationCanceledException exception)
        {
          log.Error(exception, "S3CompatibleUploadFileImpl");
          throw;
        }
        catch (AmazonS3Exception exception)
        {
          log.Error(exception, "S3CompatibleUploadFileImpl");

          // S3 failures are reported with the generic destination message, coded CreateFile.
          throw new DestinationException(
            MessageResource.CreateDestinationExceptionInfo(fileHandler.Destination.Configuration.DestinationTypeId, (int)DestinationError.CreateFile, (int)DestinationErrorCategory.Destination),
            string.Format(Strings.Dst_DestinationErrorMessage1, fileHandler.Destination.Name),
            exception,
            false);
        }
      }
      else
      {
        log.Debug("{0}. Uploading file with chunks...", "S3CompatibleUploadFileImpl");

        //NB: S3Compatible does not support server-side-encryption
        UploadFileWithChunks(fileHandler, connection.S3Transfer.S3Client, fileInfo, chunkSize, folder, remoteFileName, S3ServerSideEncryptionMethods.GetDefaultEncryptionMethod(), progress, cancellationToken);
      }

      //Ожидание отложенной фиксации файла
      var sw = Stopwatch.StartNew();
      try
      {
        do
        {
          // This polling matches the Amazon path: one lookup per second until the object is
          // visible or the timeout passes, returning null if it never appears.
          newFileInfo = GetFileInfo(fileHandler, folder, remoteFileName);

          if (newFileInfo == null)
            Thread.Sleep(1000);
        }
        while (newFileInfo == null && sw.Elapsed < timeout);
      }
      finally
      {
        sw.Stop();
      }

      log.Debug("{0}. Return: \"{1}\".", "S3CompatibleUploadFileImpl", newFileInfo);

      return newFileInfo;
    }

    /// <summary>
    /// Clamps the concurrency to 1..16. A missing value or anything outside that range becomes 4,
    /// so 8 stays 8, while 0 and 20 both become 4 rather than being limited to the nearest bound.
    /// </summary>
    private static byte CorrectMaxConcurrenceTask(byte? count)
    {
      if (!count.HasValue)
      {
        return 4;
      }
      else if (count.Value <= 16 && count.Value >= 1)
      {
        return count.Value;
      }
      else
      {
        return 4;
      }
    }

    /// <summary>
    /// Загружает файл по частям в назначение.
    /// </summary>
    /// <param name="client"></param>
    /// <param name="localFile"></param>
    /// <param name="chunkSize"></param>
    /// <param name="folder"></param>
    /// <param name="encryptionMethod"></param>
    /// <param name="progress"></param>
    /// <param name="cancellationToken"></param>
    private static void UploadFileWithChunks(S3FileHandler fileHandler, IAmazonS3 client, LocalFileInfo localFile, long chunkSize, S3FolderInfo folder, string remoteFileName, ServerSideEncryptionMethod encryptionMethod, Action<IDestinationFolderInfo, LocalFileInfo, long> progress, CancellationToken cancellationToken)
    {
      var log = Log;

      log.Debug("{0}. Begin. LocalFile: \"{1}\"; ChunkSize: \"{2}\".", "UploadFileWithChunks", localFile.FileInfo.FullName, chunkSize);

      // Only the bucket and storage-class members of the configuration are used, so either
      // configuration type works here.
      var config = fileHandler.Destination.Configuration as IS3Configuration;

      // Only S3-compatible configurations can disable payload signing. For Amazon configurations
      // the "as" cast yields null and the value is false.
      var disablePayloadSigning = (fileHandler.Destination.Configuration as S3CompatibleConfiguration)?.DisableUploadPayloadSigning ?? false;

      var jobDestInfo = fileHandler.Destination.JobDestinationInfo as IS3JobDestination;

      // This is the same key construction as in the callers and GetFileInfo, so every part and the
      // completion request target the object that polling later looks up.
      var key = fileHandler.ToRemotePath(folder != null ? fileHandler.Combine(folder.Path, remoteFileName) : remoteFileName);
      var request = new InitiateMultipartUploadRequest()
      {
        BucketName = config.BucketName,
        Key = key,
        ServerSideEncryptionMethod = encryptionMethod
      };
      // A storage class is set only when the configuration supplies one.
      if (config.TryGetStorageClass(out var storageClass))
        request.StorageClass = storageClass;

      log.Debug("{0}. Initialize upload request. BucketName: \"{1}\"; Key: \"{2}\"; StorageClass: \"{3}\"; ServerSideEncryptionMethod: \"{4}\".", "UploadFileWithChunks", request.BucketName, request.Key, request.StorageClass, request.ServerSideEncryptionMethod);
      // The total file length is stored as user metadata under "Content-Length". It is formatted
      // with the invariant culture so the digits carry no culture-specific grouping. The entry is
      // added after the log line, so it does not appear there.
      request.Metadata.Add("Content-Length", localFile.Length.ToString(CultureInfo.InvariantCulture));

      // Initiation sits outside the try block. If it fails there is no UploadId yet, so nothing
      // needs to be aborted.
      var initResponse = client.InitiateMultipartUpload(request);

      log.Debug("{0}. UploadId: \"{1}\".", "UploadFileWithChunks", initResponse.UploadId);

      // The job's concurrency setting, clamped to 1..16 with a fallback of 4, sets both the queue
      // width and the per-request timeout multiplier.
      var maximumConcurrentTasks = CorrectMaxConcurrenceTask(EvaluteConcurencyUpload(fileHandler.Destination.Configuration, fileHandler.Destination.JobDestinationInfo).Item2);

      try
      {
        // These two locals are written by the queue callbacks and read by this thread's wait loop
        // below.
        Exception uploadError = null;
        var uploadFinished = false;

        // The per-part timeout is multiplied by the number of concurrent tasks and capped at 3600
        // seconds. For example, 600 s with 4 tasks gives 2400 s, and 1200 s with 4 tasks gives
        // 3600 s instead of 4800 s. The Amazon default is used even for S3-compatible stores.
        var timeout = GetTimeout(jobDestInfo?.Timeout ?? S3JobDestinationInfo.DefaultTimeout, maximumConcurrentTasks);
        var readWriteTimeout = TimeSpan.FromSeconds(jobDestInfo?.ReadWriteTimeout ?? S3JobDestinationInfo.DefaultReadWriteTimeout);

        log.Debug("{0}. Timeout: \"{1}\"; ReadWriteTimeout: \"{2}\".", "UploadFileWithChunks", timeout, readWriteTimeout);

        // The source object is shared by all callbacks. SyncParts guards UploadResponses, which
        // collects one PartETag per finished part.
        var uploadQueue = new TaskQueue<UploadPartRequest, MultipartUploadInfo, PartETag>(new MultipartUploadInfo
        {
          Destination = fileHandler.Destination as S3Destination,
          LocalFile = localFile,
          SyncParts = new object(),
          UploadResponses = new List<PartETag>(),
          Client = client
        })
        {
          MaxConcurrentTasks = maximumConcurrentTasks,

          OnCreateTask = (queue, i) =>
          {
            log.Debug("{0}. OnCreateTask. Number: \"{1}\".", "UploadFileWithChunks", i);

            // The callback receives a 1-based part number i. The part covers the file range
            // starting at (i - 1) * chunkSize.
            var partConfig = queue.Source.Destination.Configuration as IS3Configuration;

            UploadPartRequest result;

            // With a 16 MiB chunk and a 40 MiB file: part 1 starts at 0 (16 MiB), part 2 at 16 MiB
            // (16 MiB), and part 3 at 32 MiB (8 MiB, marked last). Part 4 would start at 48 MiB,
            // where the size is negative, so it yields null.
            var filePosition = ((long)i - 1) * chunkSize;
            var partSize = Math.Min(chunkSize, localFile.Length - filePosition);
            // A part number that starts at or past the end of the file produces no request and
            // returns null.
            if (partSize > 0)
            {
              log.Debug("{0}. Creating chunk #{1}... FilePosition: \"{2}\"; Length: \"{3}\".", "UploadFileWithChunks", i, filePosition, partSize);

              result = new UploadPartRequest
              {
                BucketName = partConfig.BucketName,
                Key = key,
                UploadId = initResponse.UploadId,
                //Attention: part number must be in range from 1 to 10.000 inclusive (hard limit!).
                //This means that you can not easily upload files larger than 50 TB or 1 MB chunk size.
                //Each chunk should have a minimum size of 5 MB.
                PartNumber = i,
                FilePath = queue.Source.LocalFile.FileInfo.FullName, //SourceFile
                FilePosition = filePosition,
                PartSize = partSize,
                IsLastPart = filePosition + partSize >= localFile.Length,
                Timeout = timeout,
                ReadWriteTimeout = readWriteTimeout,
                DisablePayloadSigning = disablePayloadSigning,
              };
            }
            else
            {
              log.Debug("{0}. No data to create chunk #{1}.", "UploadFileWithChunks", i);

              result = null;
            }

            return result;
          },

          OnExecuteTask = (queue, i, arg3) =>
          {
            // Each part is retried in place, up to five attempts in total with 500 ms between
            // them, before the whole upload is failed.
            log.Debug("{0}. Uploading chunk #{1}. FilePosition: \"{2}\". PartSize: \"{3}\".", "UploadFileWithChunks", i, arg3.FilePosition, arg3.PartSize);

            UploadPartResponse uploadPartResponse;

            for (var attempt = 0; true; attempt++)
            {
              Exception exception = null;

              // The synchronous UploadPart runs on its own task so the wait below can be cut short
              // by the cancellation token. The client is passed in as the task's state object.
              var task = new Task<UploadPartResponse>((x) => {
                var s3Client = x as IAmazonS3;
                return TaskTools.TryWithSystemImpersonalization<UploadPartResponse>(() =>
                {
                  return s3Client.UploadPart(arg3);
                }, typeof(UnauthorizedAccessException));
              }, queue.Source.Client, cancellationToken);
              // This continuation runs only when the task faults, not on success or cancellation,
              // and records the task's AggregateException.
              task.ContinueWith((x) => {
                exception = x.Exception;
              }, TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled);
              task.Start();

              try
              {
                // Wait throws AggregateException when the task faults and
                // OperationCanceledException when the token is cancelled.
                task.Wait(cancellationToken);
              }
              catch (Exception exc)
              {
                log.Error(exc, "{0}. Exception on chunk uploading. ChunkNumber: \"{1}\".", "UploadFileWithChunks", i);
                // A fault is recorded and retried. Reading task.Exception directly covers the case
                // where the continuation has not yet run when Wait returns. Anything else, such as
                // cancellation, is rethrown.
                if (!task.IsFaulted)
                  throw;
                exception = task.Exception;
              }

              // This check means a cancellation requested during a successful attempt still stops
              // the part instead of recording it.
              cancellationToken.ThrowIfCancellationRequested();

              if (exception == null)
              {
                uploadPartResponse = task.Result;
                break;
              }

              log.Error(exception, "{0}. Exception on chunk uploading.", "UploadFileWithChunks");
              log.Debug("{0}. Exception details. ChunkNumber: \"{1}\"; Attempt: \"{2}\".", "UploadFileWithChunks", i, attempt);

              // A captured cancellation is propagated at once and never retried.
              if (exception is OperationCanceledException)
                throw exception;

              // try again
              var error = string.Format(Strings.Dst_FilePartUploadError3, arg3.PartNumber, arg3.FilePosition, arg3.PartSize);
              // Attempts are numbered from 0, so the fifth consecutive failure (attempt 4) ends
              // the part with a DestinationException in the Transfer category.
              if (attempt >= 4)
              {
                throw new DestinationException(
                  MessageResource.CreateDestinationExceptionInfo(fileHandler.Destination.Configuration.DestinationTypeId, (int)DestinationError.CreateFile, (int)DestinationErrorCategory.Transfer),
                  error,
                  exception,
                  false);
              }

              Thread.Sleep(500);
            }

            // A null response from an attempt that did not fault is reported in the
            // InvalidResponse category.
            if (uploadPartResponse == null)
            {
              log.Error("{0}. Response is null.", "UploadFileWithChunks");

              throw new DestinationException(
                MessageResource.CreateDestinationExceptionInfo(fileHandler.Destination.Configuration.DestinationTypeId, (int)DestinationError.CreateFile, (int)DestinationErrorCategory.InvalidResponse),
                string.Format(Strings.Dst_FileChunkUploadNullResponseError1, arg3.PartNumber),
                false);
            }

            // The ETag and part number from the response are what the completion request later
            // needs.
            return new PartETag(uploadPartResponse);
          },

          OnEndTask = (queue, i, arg3, arg4) =>
          {
            // Results are appended in the order parts finish, under the shared lock. The progress
            // callback also runs inside the lock, so calls to it never overlap. Progress reports
            // the part's start offset, or 0 if none is set.
            lock (queue.Source.SyncParts)
            {
              log.Debug("{0}. Chunk #{1} uploaded.", "UploadFileWithChunks", i);

              queue.Source.UploadResponses.Add(arg4);

              progress?.Invoke(folder, localFile, arg3.FilePosition.GetValueOrDefault());
            }
          },

          OnTaskError = (queue, i, arg3, arg4) =>
          {
            // The first failing part cancels the rest of the queue. uploadError keeps the last
            // error reported, and it is thrown after the queue finishes.
            log.Error("{0}. Failed to upload chunk #{1}: {2}.", "UploadFileWithChunks", i, arg4);

            queue.CancelAsync();

            uploadError = arg4;
          },

          OnJobCompleted = (queue) =>
          {
            // This flag is the only thing that ends the wait loop below, so the queue must raise
            // OnJobCompleted even after cancellation or errors.
            uploadFinished = true;
          }
        };

        // The queue runs asynchronously. This thread blocks and polls every 250 ms until the queue
        // reports completion.
        uploadQueue.RunAsync();

        // Cancellation does not exit this loop directly. It requests queue cancellation on every
        // pass and keeps waiting for OnJobCompleted.
        while (!uploadFinished)
        {
          if (cancellationToken.IsCancellationRequested)
          {
            log.Warn("{0}. Cancelling the file uploading...", "UploadFileWithChunks");

            uploadQueue.CancelAsync();
          }

          Thread.Sleep(250);
        }

        // Throwing here moves to the outer catch, which aborts the multipart upload so that stored
        // parts are discarded.
        if (uploadError != null)
          throw uploadError;

        // Completion is tried up to five times, 250 ms apart. The fifth failure is rethrown and
        // leads to the abort path below.
        var n = 0;
        while (true)
        {
          log.Debug("{0}. CompleteMultipartUploadRequest. UploadId: \"{1}\".", "UploadFileWithChunks", initResponse.UploadId);

          try
          {
            var completeRequest = new CompleteMultipartUploadRequest
            {
              BucketName = config.BucketName,
              Key = key,
              UploadId = initResponse.UploadId,
              PartETags = uploadQueue.Source.UploadResponses,
            };

            client.CompleteMultipartUpload(completeRequest);

            break;
          }
          catch (Exception exception)
          {
            n++;

            log.Error(exception, "{0}. Exception on {1}.", "UploadFileWithChunks", "CompleteMultipartUpload");

            if (n > 4)
              throw;

            log.Debug("{0}. Trying again...", "UploadFileWithChunks");

            Thread.Sleep(250);
          }
        }
      }
      catch (Exception exception)
      {
        // Any failure after initiation aborts the upload, including part errors, cancellation and
        // a failed completion.
        log.Error(exception, "UploadFileWithChunks");

        // Abort is tried up to five times, 250 ms apart. If all attempts fail, the abort error
        // propagates in place of the original exception.
        var n = 0;
        while (true)
        {
          log.Debug("{0}. AbortMultipartUploadRequest. UploadId: \"{1}\".", "UploadFileWithChunks", initResponse.UploadId);

          try
          {
            var abortMRequest = new AbortMultipartUploadRequest()
            {
              BucketName = config.BucketName,
              Key = key,
              UploadId = initResponse.UploadId
            };

            client.AbortMultipartUpload(abortMRequest);

            break;
          }
          catch (Exception ex)
          {
            n++;

            log.Error(ex, "{0}. Exception on {1}.", "UploadFileWithChunks", "AbortMultipartUpload");

            if (n > 4)
              throw;

            log.Debug("{0}. Trying again...", "UploadFileWithChunks");

            Thread.Sleep(250);
          }
        }

        // After a successful abort, the original exception reaches the caller unchanged.
        throw;
      }

      log.Debug("{0}. Return.", "UploadFileWithChunks");
    }

    /// <summary>
    /// Gets chunk size.
    /// </summary>
    /// <param name="fileHandler"></param>
    /// <param name="localFile"></param>
    /// <returns></returns>
    private static long GetChunkSize(S3FileHandler fileHandler, LocalFileInfo localFile)
    {
      // Sizes are in bytes. A chunk is at least 16 MiB and otherwise a whole number of MiB, chosen
      // so that no more than 9999 parts are needed.
      const int defaultChunkSize = 16 * 1024 * 1024;
      const int maxChunksCount = 9999;
      const int mb = 1024 * 1024;

      var log = Log;

      log.Debug("{0}. Begin. LocalFile: \"{1}\".", "GetChunkSize", localFile.FileInfo.FullName);

      long result;
      // Small files get the default size, which is larger than their length, so callers always
      // upload them in a single request.
      if (localFile.Length < defaultChunkSize)
      {
        log.Debug("{0}. File length is less than default chunk file. Use default chunk size value. DefaultChunkSize: \"{1}\".", "GetChunkSize", defaultChunkSize);

        result = defaultChunkSize;
      }
      else
      {
        log.Debug("{0}. Calculating chunk size value...", "GetChunkSize");

        // The integer divisions round down and the +1 rounds up to the next whole MiB. For a 200
        // GiB file: 214748364800 / 9999 = 21476984, / 1048576 = 20, +1 gives 21 MiB, which is
        // about 9753 parts. Files below roughly 156 GiB fall back to 16 MiB.
        result = (localFile.Length / maxChunksCount / mb + 1) * mb;
        if (result < defaultChunkSize)
          result = defaultChunkSize;
      }

      log.Debug("{0}. Return: \"{1}\".", "GetChunkSize", result);

      return result;
    }

    /// <summary>
    /// Загружает файл с удаленного диска.
    /// </summary>
    /// <param name="fileHandler">Файловый обработчик.</param>
    /// <param name="fileDownloadHandler">Данные о загружаемом файле.</param>
    /// <exception cref="ArgumentNullException"><paramref name="fileHandler"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="fileDownloadHandler"/> is null.</exception>
    public static void DownloadFile(S3FileHandler fileHandler, FileDownloadHandler fileDownloadHandler)
    {
      // The file info must be an S3FileInfo. Any other type is reported as an
      // ArgumentNullException for "fileInfo".
      var fileInfo = fileDownloadHandler.FileInfo as S3FileInfo;
      if (fileInfo == null)
        throw new ArgumentNullException("fileInfo");

      if (fileHandler == null)
        throw new ArgumentNullException("fileHandler");

      if (fileDownloadHandler == null)
        throw new ArgumentNullException("fileDownloadHandler");

      var connection = fileHandler.Destination.Connection as S3Connection;
      var config = fileHandler.Destination.Configuration as IS3Configuration;

      // The stored key is used as it is, with no path conversion.
      var request = new GetObjectRequest()
      {
        BucketName = config.BucketName,
        Key = fileInfo.Key
      };

      var log = Log;

      log.Debug("{0}. Begin. BucketName: \"{1}\"; Key: \"{2}\".", "DownloadFile", request.BucketName, request.Key);

      try
      {
        // position is the byte offset in the object where the next chunk is written.
        long position = 0;
        using (var response = connection.S3Transfer.S3Client.GetObject(request))
        {
          // The stream is read through a 1 MiB buffer. Each read is copied to an array of exactly
          // count bytes, so a short read never passes leftover buffer bytes. For example, reads of
          // 1 MiB, 1 MiB and 0.5 MiB are written at offsets 0, 1048576 and 2097152.
          var bytes = new byte[1024 * 1024];

          int count;
          while ((count = response.ResponseStream.Read(bytes, 0, bytes.Length)) > 0)
          {
            fileDownloadHandler.WriteChunk(position, bytes.Take(count).ToArray());

            position += count;
          }
        }
      }
      catch (AmazonS3Exception exception)
      {
        // Unlike GetFileInfo, a missing object is not special-cased here. Every S3 error becomes a
        // DestinationException coded ReadFile.
        log.Error(exception, "DownloadFile");

        throw new DestinationException(
          MessageResource.CreateDestinationExceptionInfo(fileHandler.Destination.Configuration.DestinationTypeId, (int)DestinationError.ReadFile, (int)DestinationErrorCategory.Destination),
          string.Format(Strings.Dst_DestinationErrorMessage1, fileHandler.Destination.Name),
          exception,
          false);
      }
      catch (Exception exception)
      {
        // Errors that are not from S3, including those thrown by WriteChunk, are logged and
        // rethrown unchanged.
        log.Error(exception, "DownloadFile");

        throw;
      }

      log.Debug("{0}. Return.", "DownloadFile");
    }

    #region Поиск, удаление

    /// <summary>
    /// Gets file info.
    /// </summary>
    /// <param name="fileHandler"></param>
    /// <param name="folder"></param>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static S3FileInfo GetFileInfo(S3FileHandler fileHandler, S3FolderInfo folder, string fileName)
    {
      if (fileHandler == null)
        throw new ArgumentNullException("fileHandler");

      // An empty name is rejected with ArgumentNullException as well, not only null.
      if (String.IsNullOrEmpty(fileName))
        throw new ArgumentNullException("fileName");

      var connection = fileHandler.Destination.Connection as S3Connection;
      var config = fileHandler.Destination.Configuration as IS3Configuration;

      // This key construction is the same as the one used by the uploads, so their polling loops
      // look up exactly the uploaded object.
      var path = fileHandler.ToRemotePath(folder != null ? fileHandler.Combine(folder.Path, fileName) : fileName);

      var request = new GetObjectMetadataRequest
      {
        BucketName = config.BucketName,
        Key = path
      };

      var log = Log;

      log.Debug("{0}. {1}: \"{2}\"; {3}: \"{4}\".", "GetFileInfo", "BucketName", request.BucketName, "Key", request.Key);

      S3FileInfo result;
      try
      {
        // A metadata-only request, so the object body is not transferred.
        var response = connection.S3Transfer.S3Client.GetObjectMetadata(request);

        result = new S3FileInfo(path, response);
      }
      catch (AmazonS3Exception exception)
      {
        // Forbidden is treated as "does not exist" too. S3 answers a metadata request for a
        // missing key with 403 when the caller lacks list permission. The upload polling therefore
        // keeps waiting on 403 as well.
        if ((exception.StatusCode == HttpStatusCode.NotFound) ||
            (exception.StatusCode == HttpStatusCode.Forbidden))
        {
          log.Debug("{0}. The file does not exist. {1}: \"{2}\"; {3}: \"{4}\"", "GetFileInfo", "BucketName", request.BucketName, "Key", request.Key);

          result = null;
        }
        else
        {
          log.Error(exception, "GetFileInfo");

          throw new DestinationException(
            MessageResource.CreateDestinationExceptionInfo(fileHandler.Destination.Configuration.DestinationTypeId, (int)DestinationError.GetFileInfo, (int)DestinationErrorCategory.Destination),
            string.Format(Strings.Dst_DestinationErrorMessage1, fileHandler.Destination.Name),
            exception,
            false);
        }
      }
      catch (Exception exception)
      {
        log.Error(exception, "GetFileInfo");

        throw;
      }

      log.Debug("{0}. Return: \"{1}\".", "GetFileInfo", result);

      return result;
    }

    /// <summary>
    /// Удаляет файл в удаленном каталоге
    /// </summary>
    /// <param name="fileHandler">Файловый обработчик.</param>
    /// <param name="fileInfo">Информация о файле, который будет удален.</param>
    /// <exception cref="ArgumentNullException"><paramref name="fileHandler"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="fileInfo"/> is null.</exception>
    /// <exception cref="DestinationException">Ошибка при удалении файла на удаленном ресурсе.</exception>
    public static void DeleteFile(S3FileHandler fileHandler, S3FileInfo fileInfo)
    {
      if (fileHandler == null)
        throw new ArgumentNullException("fileHandler");

      if (fileInfo == null)
        throw new ArgumentNullException("fileInfo");

      var connection = fileHandler.Destination.Connection as S3Connection;
      var config = fileHandler.Destination.Configuration as IS3Configuration;

      // The key stored in the file info is used directly, with no path conversion.
      var request = new DeleteObjectRequest
      {
        BucketName = config.BucketName,
        Key = fileInfo.Key,
      };

      var log = Log;

      log.Debug("{0}. Begin. {1}: \"{2}\"; {3}: \"{4}\".", "DeleteFile", "BucketName", request.BucketName, "Key", request.Key);

      try
      {
        connection.S3Transfer.S3Client.DeleteObject(request);
      }
      catch (AmazonS3Exception exception)
      {
        // Every S3 error is logged as an error first, including NotFound, which is then ignored so
        // that deleting a missing file succeeds.
        log.Error(exception, "DeleteFile");

        if (exception.StatusCode == HttpStatusCode.NotFound)
        {
          log.Debug("{0}. File not found. Ignore the exception.", "DeleteFile");
        }
        else
        {
          throw new DestinationException(
            MessageResource.CreateDestinationExceptionInfo(fileHandler.Destination.Configuration.DestinationTypeId, (int)DestinationError.DeleteFile, (int)DestinationErrorCategory.Destination),
            string.Format(Strings.Dst_DestinationErrorMessage1, fileHandler.Destination.Name),
            exception,
            false);
        }
      }
      catch (Exception exception)
      {
        // Errors that are not from S3 are logged and rethrown unchanged.
        log.Error(exception, "DeleteFile");

        throw;
      }

      log.Debug("{0}. The file has deleted. {1}: \"{2}\"; {3}: \"{4}\"", "DeleteFile", "BucketName", request.BucketName, "Key", request.Key);
    }

    /// <summary>
    /// Выполняет поиск файлов.
    /// </summary>
    /// <param name="fileHandler">Файловый обработчик.</param>
    /// <param name="folderInfo">Папка для поиска файла.</param>
    /// <param name="mask">Маска файлов для поиска.</param>
    /// <returns>Данные об элементах назначения.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="fileHandler"/> is null.</exception>
    public static IDestinationItemInfo[] SearchFiles(S3FileHandler fileHandler, S3FolderInfo folderInfo, string mask)
    {
      if (fileHandler == null)
        throw new ArgumentNullException("fileHandler");

      var searchResult = new List<IDestinationItemInfo>();
      var connection = fileHandler.Destination.Connection as S3Connection;
      var config = fileHandler.Destination.Configuration as IS3Configuration;

      // A null folder lists from the bucket root. The delimiter makes S3 group deeper keys into
      // CommonPrefixes, so S3Objects holds only the folder's direct children. Each page is limited
      // to 128 keys.
      ListObjectsRequest request = new ListObjectsRequest()
      {
        BucketName = config.BucketName,
        Prefix = folderInfo != null ? folderInfo.Key : string.Empty,
        Delimiter = fileHandler.RemotePathDelimiter.ToString(CultureInfo.InvariantCulture),
        MaxKeys = 128,
      };

      Func<string, string> postprocess;
      // S3-compatible keys are used as they arrive. For Amazon the listing asks for URL-encoded
      // keys, and each key and marker is decoded before use.
      if (fileHandler.Destination.Configuration is S3CompatibleConfiguration)
      {
        postprocess = (key) => key;
      }
      else
      {
        //NB: Хранилище backblaze не поддерживает кириллицу в url запросах
        request.Encoding = EncodingType.Url;
        postprocess = (key) => WebUtility.UrlDecode(key);
      }

      var log = Log;

      log.Debug("{0}. Begin. BucketName: \"{1}\"; Prefix: \"{2}\"; Delimiter: \"{3}\"; MaxKeys: \"{4}\"; Encoding: \"{5}\".", "SearchFiles", request.BucketName, request.Prefix, request.Delimiter, request.MaxKeys, request.Encoding);

      // The file mask is turned into a regular expression that is matched against each object's
      // name, not its full key.
      var regex = FileHandlerBase.GetFileMaskExpression(mask);

      // The setting is read as minutes here, so the fallback of 900 gives a budget of 15 hours.
      var timeout = TimeSpan.FromMinutes(SearchTimeout);

      uint counter = 0;
      var sw = Stopwatch.StartNew();
      do
      {
        log.Debug("{0}. Starting the searching iteration... Iteration: \"{1}\"; Elapsed : \"{2}\".", "SearchFiles", counter, sw.Elapsed);

        ListObjectsResponse response;

        try
        {
          log.Debug("{0}. Requesting objects... Request.Marker: \"{1}\".", "SearchFiles", request.Marker);

          response = connection.S3Transfer.S3Client.ListObjects(request);

          log.Debug("{0}. Response received. Response.IsTruncated: \"{1}\"; Response.NextMarker: \"{2}\"; Response.S3Objects.Count: \"{3}\".", "SearchFiles", response.IsTruncated, response.NextMarker, response.S3Objects?.Count ?? 0);
        }
        catch (AmazonS3Exception exception)
        {
          // A 404, such as a missing bucket, ends the search and returns what was collected so
          // far, which may be nothing.
          if (exception.StatusCode == HttpStatusCode.NotFound)
          {
            log.Error(exception, "{0}. Not found exception. Break the searching procedure.", "SearchFiles");

            break;
          }

          throw new DestinationException(
            MessageResource.CreateDestinationExceptionInfo(fileHandler.Destination.Configuration.DestinationTypeId, (int)DestinationError.GetFileList, (int)DestinationErrorCategory.Destination),
            string.Format(Strings.Dst_DestinationErrorMessage1, fileHandler.Destination.Name),
            exception,
            false);
        }

        // A page without objects is treated as empty. The key is replaced by its decoded form, so
        // the S3FileInfo built from this object carries the readable key.
        foreach (var s3Object in response.S3Objects ?? Enumerable.Empty<S3Object>())
        {
          s3Object.Key = postprocess(s3Object.Key);

          var name = S3FileInfo.GetObjectName(s3Object.Key);
          var type = GetS3ObjectType(s3Object.Key);

          // Keys ending in '/' (folder markers, including the folder's own marker) are excluded.
          // Only file objects whose name matches the mask are kept.
          if (regex.IsMatch(name) && (type == DestinationItemType.File))
          {
            var info = CreateDestinationItemInfo(s3Object);
            if (info != null)
              searchResult.Add(info);
          }
        }

        // The next page starts from the decoded NextMarker. If the response is not truncated, or
        // is truncated without a NextMarker, the marker becomes null and the loop stops after this
        // page.
        request.Marker = response.IsTruncated == true ? postprocess(response.NextMarker) : null;
        
        log.Debug("{0}. Finishing the searching iteration... Iteration: \"{1}\"; Elapsed : \"{2}\".", "SearchFiles", counter, sw.Elapsed);

        counter++;

        // The budget is checked after each page, so at least one page is always processed and the
        // total can exceed the budget by one request.
        if (sw.Elapsed > timeout)
          throw new TimeoutException($"Timeout \"{timeout}\" expired.");
      }
      while (!string.IsNullOrEmpty(request.Marker));

      var result = searchResult.ToArray();

      log.Debug("{0}. Return: \"{1}\".", "SearchFiles", result);

      return result;
    }

    /// <summary>
    /// Выполняет поиск папок.
    /// </summary>
    /// <param name="fileHandler">Файловый обработчик.</param>
    /// <param name="folderInfo">Папка для поиска папок.</param>
    /// <param name="mask">Маска папок для поиска.</param>
    /// <returns>Данные об элементах назначения.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="fileHandler"/> is null.</exception>
    public static IDestinationItemInfo[] SearchFolders(S3FileHandler fileHandler, S3FolderInfo folderInfo, string mask)
    {
      if (fileHandler == null)
        throw new ArgumentNullException("fileHandler");

      var searchResult = new List<IDestinationItemInfo>();
      var connection = fileHandler.Destination.Connection as S3Connection;
      var config = fileHandler.Destination.Configuration as IS3Configuration;

      ListObjectsRequest request = new ListObjectsRequest()
      {
        BucketName = config.BucketName,
        Prefix = folderInfo != null ? folderInfo.Key : string.Empty,
        Delimiter = fileHandler.RemotePathDelimiter.ToString(CultureInfo.InvariantCulture),
        MaxKeys = 128,
      };
      // The prefix being listed is kept so that a common prefix equal to it can be skipped below.
      var root = request.Prefix ?? string.Empty;

      Func<string, string> postprocess;
      if (fileHandler.Destination.Configuration is S3CompatibleConfiguration)
      {
        postprocess = (key) => key;
      }
      else
      {
        //NB: Хранилище backblaze не поддерживает кириллицу в url запросах
        request.Encoding = EncodingType.Url;
        postprocess = (key) => WebUtility.UrlDecode(key);
      }

      var log = Log;

      log.Debug("{0}. Begin. BucketName: \"{1}\"; Prefix: \"{2}\"; Delimiter: \"{3}\"; MaxKeys: \"{4}\"; Encoding: \"{5}\".", "SearchFolders", request.BucketName, request.Prefix, request.Delimiter, request.MaxKeys, request.Encoding);

      var regex = FileHandlerBase.GetFileMaskExpression(mask);

      var timeout = TimeSpan.FromMinutes(SearchTimeout);

      uint counter = 0;
      var sw = Stopwatch.StartNew();
      do
      {
        log.Debug("{0}. Starting the searching iteration... Iteration: \"{1}\"; Elapsed : \"{2}\".", "SearchFolders", counter, sw.Elapsed);

        ListObjectsResponse response;

        try
        {
          log.Debug("{0}. Requesting objects... Request.Marker: \"{1}\".", "SearchFolders", request.Marker);

          response = connection.S3Transfer.S3Client.ListObjects(request);

          log.Debug("{0}. Response received. Response.IsTruncated: \"{1}\"; Response.NextMarker: \"{2}\"; Response.CommonPrefixes.Count: \"{3}\".", "SearchFolders", response.IsTruncated, response.NextMarker, response.CommonPrefixes?.Count ?? 0);
        }
        catch (AmazonS3Exception exception)
        {
          if (exception.StatusCode == HttpStatusCode.NotFound)
          {
            log.Error(exception, "{0}. Not found exception. Break the searching procedure.", "SearchFolders");

            break;
          }

          throw new DestinationException(
            MessageResource.CreateDestinationExceptionInfo(fileHandler.Destination.Configuration.DestinationTypeId, (int)DestinationError.GetFileList, (int)DestinationErrorCategory.Destination),
            string.Format(Strings.Dst_DestinationErrorMessage1, fileHandler.Destination.Name),
            exception,
            false);
        }

        // Folders come from CommonPrefixes, not from marker objects. With prefix "a/" and a key
        // "a/b/x", the entry is "a/b/". Folders with no marker object are therefore listed too.
        foreach (var key in response.CommonPrefixes ?? Enumerable.Empty<string>())
        {
          var k = postprocess(key);

          // Empty entries and the searched folder's own prefix are skipped, so a folder is never
          // listed as its own child.
          if ((String.IsNullOrEmpty(k) || string.Equals(k, root, StringComparison.Ordinal)))
            continue;

          // Folders from a listing carry empty attributes, with no dates.
          var info = new S3FolderInfo(k, new S3FolderAttributes());

          if (regex.IsMatch(info.Name))
            searchResult.Add(info);
        }

        string nextMarker = null;
        // If a truncated response lacks NextMarker, the listing continues after the last common
        // prefix of this page. If that is also missing, the marker is null and the search stops.
        if (response.IsTruncated == true)
        {
          nextMarker = postprocess(response.NextMarker);
          if (string.IsNullOrEmpty(nextMarker))
          {
            var lastCommonPrefix = response.CommonPrefixes?.LastOrDefault();
            nextMarker = String.IsNullOrEmpty(lastCommonPrefix) ? null : postprocess(lastCommonPrefix);
          }
        }
        request.Marker = nextMarker;

        log.Debug("{0}. Finishing the searching iteration... Iteration: \"{1}\"; Elapsed : \"{2}\".", "SearchFolders", counter, sw.Elapsed);

        counter++;

        // As in SearchFiles, the time budget is checked after each page, so one page is always
        // processed.
        if (sw.Elapsed > timeout)
          throw new TimeoutException($"Timeout \"{timeout}\" expired.");
      }
      while (!string.IsNullOrEmpty(request.Marker));

      var result = searchResult.ToArray();

      log.Debug("{0}. Return: \"{1}\".", "SearchFolders", result);

      return result;
    }

    /// <summary>
    /// Gets S3 search timeout.
    /// </summary>
    private static int SearchTimeout
    {
      // The value is looked up under TimeoutConfiguration/Destination/S3/SearchTimeout in the
      // product's settings file on every access. If the node is missing or cannot be read as an
      // int, the value is 900.
      get
      {
        var node = CustomTimeoutsHelper.CombineNodes("TimeoutConfiguration", "Destination", "S3", "SearchTimeout");

        if (!new CustomTimeoutsHelper(ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath()).TryGet<int>(node, out int result))
          result = 900;

        return result;
      }
    }

    /// <summary>
    /// Maps an object to a file or folder info based on its trailing '/'. Keys of unknown type give
    /// null.
    /// </summary>
    private static IDestinationItemInfo CreateDestinationItemInfo(S3Object s3Object)
    {
      var type = GetS3ObjectType(s3Object.Key);

      switch (type)
      {
        case DestinationItemType.File:
          return new S3FileInfo(s3Object);

        case DestinationItemType.Folder:
          return new S3FolderInfo(s3Object);

        default:
          return null;
      }
    }

    /// <summary>
    /// The check is against a literal '/', independent of the handler's configured delimiter. For
    /// example, "a/b/" is a folder, "a/b.txt" is a file, and an empty key is Unknown.
    /// </summary>
    private static DestinationItemType GetS3ObjectType(string key)
    {
      if (String.IsNullOrEmpty(key))
        return DestinationItemType.Unknown;

      return key.LastOrDefault() == '/' ? DestinationItemType.Folder : DestinationItemType.File;
    }

    #endregion

    /// <summary>
    /// Non-positive values become 600 seconds. With more than one thread the value is multiplied by
    /// the thread count and capped at 3600, so 300 s × 4 gives 1200 s. With one thread no cap
    /// applies, so 7200 stays 7200.
    /// </summary>
    private static TimeSpan GetTimeout(int seconds, byte threads)
    {
      if (seconds <= 0)
        seconds = 600;

      if (threads > 1)
      {
        seconds = Math.Min(3600, seconds * threads);
      }

      return TimeSpan.FromSeconds(seconds);
    }

    /// <summary>
    /// A logger is fetched on every access, which is why the methods copy it into a local variable
    /// once.
    /// </summary>
    private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }
  }
}
