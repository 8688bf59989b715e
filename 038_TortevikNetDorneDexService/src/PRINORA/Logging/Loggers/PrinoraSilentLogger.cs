/*
 * Silent logger whose configuration path comes from LogDefs and whose upload sends only the log
 * folder, with no extra report. UploadLog derives the folder from the configuration file,
 * compresses and uploads it under a new random id, and throws InvalidOperationException when no
 * folder can be derived.
 */
using _Context = Tortevik.Net.DorneDex.Service.Context;

using NLog;
using System;
using NLog.Config;
using Net.Tortevik.DorneDex.Tools.DynamicLog;
using System.IO;
using Tortevik.Net.DorneDex.Service.PRINORA.WebLog;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.Def;
using Tortevik.Net.DorneDex.Service.State.States.Business;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging.Loggers
{
    public class PrinoraSilentLogger : BaseJoiningNlog
    {
        readonly _Context.ServiceContext _serviceContext;
        public PrinoraSilentLogger(Tortevik.Net.DorneDex.Service.Context.ServiceContext serviceContext) : base(serviceContext)
        {
            _serviceContext = serviceContext;
        }

        public override string PathOfConfguration => LogDefs.PrinoraSilentLogConfigurationFullFileName;

        public override void UploadLog()
        {
            Guid guid = Guid.NewGuid();
            string logId = guid.ToString();
            var directoryPath = Path.GetDirectoryName(NLogHandler.GetPathOfLog(PathOfConfguration));
            if (directoryPath != null)
                FileMovedHandler.CompressAndUpload(_serviceContext, directoryPath, logId);
            else
                throw new InvalidOperationException("Log folder not found: " + PathOfConfguration);
        }
    }
}
