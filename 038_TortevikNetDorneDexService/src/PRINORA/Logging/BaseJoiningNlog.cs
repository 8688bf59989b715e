/*
 * Base for loggers that merge their own NLog XML configuration file into the process-wide NLog
 * configuration and later take it out again. Active writes the file if it is missing, loads it
 * with auto-reload, copies its named targets and rules into LogManager.Configuration, records the
 * path of a file target and notifies the desktop callback. Deactive undoes the merge, notifies the
 * callback and deletes the configuration file, while CleanUpLog deletes the log file itself.
 * Subclasses supply the configuration path and the upload.
 */
using _Context = Tortevik.Net.DorneDex.Service.Context;

using System;
using NLog;
using NLog.Config;
using Net.Tortevik.DorneDex.Tools.DynamicLog;
using System.IO;
using System.Linq;
using Tortevik.Net.DorneDex.Service.Properties;
using NLog.Targets;
using NLog.Layouts;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging
{
    public abstract class BaseJoiningNlog
    {
        readonly _Context.ServiceContext _serviceContext;
        /// <summary>
        /// Set once Active has loaded this logger's configuration and cleared by Deactive; IsActive
        /// reports whether it is set.
        /// </summary>
        LoggingConfiguration _configuration;

        private string PathOfLog { get; set; }
        public BaseJoiningNlog(Tortevik.Net.DorneDex.Service.Context.ServiceContext serviceContext)
        {
            _serviceContext = serviceContext;
        }

        public Boolean IsActive { get { return _configuration != null; } }
        public Boolean IsAvail { get { return File.Exists(PathOfConfguration); } }
        public virtual String PathLog { get { return PathOfLog; } }
        public abstract string PathOfConfguration { get; }
        /// <summary>
        /// Calling this while already active first removes the earlier merge, so targets and rules
        /// don't stack. An existing configuration file is reused as is, and configurationtText is
        /// then ignored. Outer exceptions are logged and swallowed, so the caller is not told of a
        /// failure.
        /// </summary>
        public virtual void Active(string configurationtText = "")
        {
            var logger = Log;
            logger.Debug("{0}. Active logging. Path of configuration: {1}", "Active", PathOfConfguration);
            try
            {
                if (_configuration != null)
                {
                    Deactive();
                }

                if (!string.IsNullOrEmpty(PathOfConfguration))
                {
                    if (!File.Exists(PathOfConfguration))
                        File.WriteAllText(PathOfConfguration, 
                            string.IsNullOrEmpty(configurationtText) ? 
                            Tortevik.Net.DorneDex.Service.Properties.Resources.NlogConfiguration : 
                            configurationtText);

                    _configuration = new NLog.Config.XmlLoggingConfiguration(PathOfConfguration) { AutoReload = true };

                    try
                    {
                        // Installs an empty configuration when none exists so the targets and
                        // rules below have somewhere to go.
                        NLog.LogManager.Configuration = NLog.LogManager.Configuration ?? new LoggingConfiguration();
                        LoggingConfiguration sourceConfiguration = NLog.LogManager.Configuration;
                        foreach (var target in _configuration.ConfiguredNamedTargets.ToArray())
                            sourceConfiguration.AddTarget(target.Name, target);
                        foreach (var rule in _configuration.LoggingRules.ToArray())
                            sourceConfiguration.LoggingRules.Add(rule);

                        // Only the first file target whose FileName is a SimpleLayout sets
                        // PathOfLog, from its FixedText, and the loop stops there.
                        foreach (var target in _configuration.AllTargets)
                        {
                            FileTarget tg = target as FileTarget;
                            if (tg?.FileName is SimpleLayout)
                            {
                                PathOfLog = ((SimpleLayout)tg.FileName).FixedText;
                                // A failure to grant the current account permissions on the log
                                // directory is ignored so activation still completes.
                                try
                                {
                                    var dirName = new FileInfo(PathLog).Directory;
                                    if (dirName != null)
                                        global::Net.Tortevik.DorneDex.Defs.Native.Win32.SetFullControlPermissionsToCurrentAccount(dirName.FullName);
                                }
                                catch 
                                {
                                }

                                break;
                            }
                        }
                        // Existing logger instances pick up the merged targets and rules only
                        // after this call.
                        NLog.LogManager.ReconfigExistingLoggers();

                        _serviceContext.DesktopCallback?.ActiveLog(PathOfConfguration);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Active");
                        throw;
                    }

                }
                else
                    logger.Debug("{0}. Configuration not exist.", "Active");


            }
            catch (Exception ex)
            {
                logger.Error(ex, "Active");
            }

            logger.Debug("{0}. Return.", "Active");
        }
        /// <summary>
        /// Removes targets by name and rules by reference, matching how Active added them. Deleting
        /// the configuration file means the next Active writes a fresh one from its text or
        /// resource. Errors are logged, not rethrown.
        /// </summary>
        public void Deactive()
        {
            var logger = Log;
            logger.Debug("Deactive");
            try
            {
                var sourceConfiguration = NLog.LogManager.Configuration;
                if (sourceConfiguration != null && _configuration != null)
                {
                    foreach (var target in _configuration.ConfiguredNamedTargets?.ToArray() ?? new Target[] { })
                        sourceConfiguration.RemoveTarget(target.Name);
                    foreach (var rule in _configuration.LoggingRules.ToArray() ?? new LoggingRule[] { })
                        sourceConfiguration.LoggingRules.Remove(rule);
                }
                NLog.LogManager.ReconfigExistingLoggers();
                _configuration = null;

                _serviceContext.DesktopCallback.DeactiveLog(PathOfConfguration);

                if (File.Exists(PathOfConfguration))
                { File.Delete(PathOfConfguration); }

            }
            catch (Exception ex)
            {
                logger.Error(ex, "Deactive");
            }
        }
        public void CleanUpLog()
        {
            var logger = Log;
            logger.Debug("CleanUpLog");
            try
            {
                // While the configuration file exists, the log path is read from it; otherwise
                // PathLog is used, which a subclass may override. Unlike Active and Deactive, this
                // method rethrows failures.
                var fileName = File.Exists(PathOfConfguration) ? NLogHandler.GetPathOfLog(PathOfConfguration) : PathLog;
                logger.Debug("{0}. Path of log: {1}.", "CleanUpLog", PathOfLog);

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex, "CleanUpLog");
                throw;
            }
        }

        public abstract void UploadLog();

        protected static NLog.Logger Log { get { return LogManager.GetCurrentClassLogger(); } }
    }
}
