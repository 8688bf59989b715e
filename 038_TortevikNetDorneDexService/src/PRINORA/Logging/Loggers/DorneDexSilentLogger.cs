/*
 * Uploads the silent log's folder to the logging service. UploadLog compresses the directory that
 * holds the silent log file into chunk files under a fresh session id. It sends each chunk in its
 * own call, tagged with the agent's key and id. The session folder is deleted in a finally block,
 * so it is removed even when compression or upload fails.
 */
using System;
using System.IO;
using Net.Tortevik.DorneDex.Web.Client.Model;
using Net.Tortevik.DorneDex.Web.Client.Logging;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Tortevik.Net.DorneDex.Service.Context;
using System.IO.Compression;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging.Loggers
{
	public class DorneDexSilentLogger : BaseJoiningNlog
	{
		readonly ServiceContext _serviceContext;

		public DorneDexSilentLogger(ServiceContext serviceContext)
			: base(serviceContext)
		{
			_serviceContext = serviceContext;
		}

		public override void UploadLog()
		{
			// A new GUID per call keeps each upload's chunks apart and names the folder removed
			// afterwards.
			var uploadSessionId = Guid.NewGuid().ToString();
			try
			{
				string logDirectoryPath = Path.GetDirectoryName(_serviceContext.Loggers.DorneDexSilentLogger.LogFileFullName);
				// GetDirectoryName gives null or empty when the log file name has no directory
				// part; the call stops here rather than compressing nothing.
				if (string.IsNullOrEmpty(logDirectoryPath))
				{
					throw new InvalidOperationException("NLog is not available.");
				}

				var chunks = FileMovedHandler.Compress(logDirectoryPath, uploadSessionId);
				UploadFileToServer(_serviceContext, chunks, uploadSessionId);
			}
			finally
			{
				FileMovedHandler.DeleteUploadSessionFolder(uploadSessionId);
			}
		}

		private static void UploadFileToServer(ServiceContext context, FileInfo[] chunkFiles, string sessionId)
		{
			foreach (var chunkFile in chunkFiles)
			{
				// Each chunk file is read fully into memory before it is sent.
				WcfExtensions.UsingA<LoggingClient>(ServiceProvider.CreateLoggingClient, client => client.UploadLogChunk(context.AgentIdentificator.AgentKey, context.AgentIdentificator.AgentId.ToString(), new LogInfo
				{
					FileName = chunkFile.Name,
					FileStream = File.ReadAllBytes(chunkFile.FullName),
					SessionId = sessionId,
				}), true, 3, 1000);
			}
		}

		public override string PathOfConfguration
		{
			get
			{
				return Tortevik.Net.DorneDex.Service.PRINORA.Logging.Def.LogDefs.DorneDexSilentLogConfigurationFullFileName;
			}
		}
	}
}
