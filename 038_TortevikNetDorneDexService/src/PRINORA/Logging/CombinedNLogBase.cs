/*
 * Manages a set of NLog targets that a subclass owns, inside the process-wide LogManager
 * configuration, driven by an XML configuration file on disk. Subclasses supply the file path, a
 * default XML string and the names of their targets. The base reads the fixed file names of those
 * file targets to locate log files. Activate loads the file and merges the owned targets and their
 * rules into LogManager.Configuration, and Deactivate removes them and deletes the file.
 * ActivateConfiguration writes a new file between the two, keeping a backup copy for rollback. The
 * log files found this way can be deleted, or grouped by folder and passed to
 * FileMovedHandler.Compress for upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;
using Net.Tortevik.DorneDex.Defs.Native;
using Tortevik.Net.DorneDex.Service.Context;
using Win32 = Net.Tortevik.DorneDex.Defs.Native.Win32;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging
{
    /// <summary>
    /// Instances work on the shared LogManager.Configuration by target name, so two subclasses
    /// whose TargetNames overlap would replace or remove each other's targets.
    /// </summary>
    public abstract class CombinedNLogBase
    {
        public CombinedNLogBase(ServiceContext serviceContext)
        {
            ServiceContext = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));
        }

        /// <summary>
        /// A blank value makes IsConfigurationEnabled false, which turns Activate and Deactivate
        /// into no-ops, but ActivateConfiguration throws on it.
        /// </summary>
        public abstract string ConfigurationFullFileName { get; }

        protected ServiceContext ServiceContext { get; private set; }

        /// <summary>
        /// Get all log file full names
        /// </summary>
        public IEnumerable<string> LogFileFullNames
        {
            get
            {
                LoggingConfiguration loggingConfiguration;

                // When the configuration file exists, log names come from it; otherwise they come
                // from the default configuration, so names are known even before activation.
                if (IsConfigurationEnabled)
                {
                    loggingConfiguration = new XmlLoggingConfiguration(ConfigurationFullFileName) { AutoReload = false };
                }
                else
                {
                    // XmlLoggingConfiguration is built here from a path, so the default XML string
                    // is round-tripped through a temporary file.
                    var tmpConfigFileName = Path.GetTempFileName();

                    try
                    {
                        File.WriteAllText(tmpConfigFileName, GetDefaultConfiguration());
                        loggingConfiguration = new XmlLoggingConfiguration(tmpConfigFileName) { AutoReload = false };
                    }
                    catch
                    {
                        // Any failure while writing or parsing the default yields an empty
                        // sequence instead of an exception.
                        loggingConfiguration = null;
                    }
                    finally
                    {
                        // Runs after the file has been read or has failed to parse, so the temp
                        // file is removed in every case.
                        if (File.Exists(tmpConfigFileName))
                        {
                            File.Delete(tmpConfigFileName);
                        }
                    }
                }

                // For each owned name, take the FileTarget itself or a FileTarget one wrapper
                // level down. Keep only a FileName that is a SimpleLayout with fixed text. For
                // example "C:\logs\svc.log" is kept, while "${basedir}/svc.log" is dropped. Blanks
                // and exact duplicates are removed and TargetNames order is preserved. The
                // configuration is re-read on every get.
                return loggingConfiguration == null
                    ? Enumerable.Empty<string>()
                    : (from targetName in TargetNames
                       let target = loggingConfiguration.FindTargetByName(targetName)
                       where target != null
                       select
                           target is FileTarget
                               ? (target as FileTarget).FileName as SimpleLayout
                               : target is WrapperTargetBase && (target as WrapperTargetBase).WrappedTarget is FileTarget
                                   ? ((target as WrapperTargetBase).WrappedTarget as FileTarget).FileName as SimpleLayout
                                   : null
                        into sl
                       where sl != null && sl.IsFixedText
                       select sl.FixedText into ll
                       where !String.IsNullOrWhiteSpace(ll)
                       select ll).Distinct().ToArray();
            }
        }

        /// <summary>
        /// Gets a log file (if it exists) full name from first target found in NLog configuration. 
        /// </summary>
        public string LogFileFullName
        {
            // The first name in TargetNames order, or null when no owned target has a fixed file
            // name.
            get { return LogFileFullNames.FirstOrDefault(); }
        }
        
        /// <summary>
        /// Used as the fallback both for locating log names and for ActivateConfiguration when it
        /// is given a blank string.
        /// </summary>
        public abstract string GetDefaultConfiguration();

        /// <summary>
        /// Gets a value indicating whether the configuration is enabled, i.e. a configuration file exists.
        /// </summary>
        public bool IsConfigurationEnabled
        {
            get { return !String.IsNullOrWhiteSpace(ConfigurationFullFileName) && File.Exists(ConfigurationFullFileName); }
        }

        /// <summary>
        /// Deactivates the logger.
        /// </summary>
        public virtual void Deactivate(bool deleteLogFiles = false)
        {
            // Names are captured before the file is deleted. Afterwards LogFileFullNames would
            // fall back to the default configuration and could report different paths. Nothing
            // happens at all when the file is absent.
            if (IsConfigurationEnabled)
            {
                // store log file names
                var logFileFullNames = LogFileFullNames.ToArray();

                // deactivate configuration if exists        
                DetachConfiguration();

                // delete configuration file
                File.Delete(ConfigurationFullFileName);

                // Log files are removed only on request, and errors are ignored.
                if (deleteLogFiles)
                {
                    DeleteLogFiles(logFileFullNames, true);
                }
            }
        }

        /// <summary>
        /// Activates the logger according to the configuration file.
        /// </summary>
        public virtual void Activate()
        {
            // Silently does nothing when the file is missing. AttachConfiguration throws if the
            // file defines none of the owned targets.
            if (IsConfigurationEnabled)
            {
                var loggingConfiguration = new XmlLoggingConfiguration(ConfigurationFullFileName) { AutoReload = false };
                AttachConfiguration(loggingConfiguration);
            }
        }

        /// <summary>
        /// Activates the logger according to the configuration string provided.
        /// <remarks>When older configurations aren't the same as the new one, the old configuration file and log files will be deleted.</remarks>
        /// </summary>
        /// <param name="configuration">NLog configuration.</param>
        public virtual void ActivateConfiguration(string configuration)
        {
            // A target path is required because the configuration is written to disk below.
            if (String.IsNullOrWhiteSpace(ConfigurationFullFileName))
            {
                throw new InvalidOperationException("NLog configuration file name not specified.");
            }

            if (String.IsNullOrWhiteSpace(configuration))
            {
                // A blank argument falls back to the default, and only a blank default is an
                // error.
                if (String.IsNullOrWhiteSpace(configuration = GetDefaultConfiguration()))
                {
                    throw new InvalidOperationException("Invalid NLog configuration string.");
                }
            }

            // Old log names are taken before anything changes, so they can be compared with the
            // new ones after activation.
            var logFileFullNames = LogFileFullNames.ToArray();
            // For example "C:\svc\NLog.config" is backed up as "C:\svc\NLog.config.tmp",
            // overwriting any existing copy.
            var tmpCopyFileName = ConfigurationFullFileName + ".tmp";

            if (File.Exists(ConfigurationFullFileName))
            {
                try
                {
                    // If the copy fails, no backup exists and a later failure cannot restore the
                    // old configuration.
                    File.Copy(ConfigurationFullFileName, tmpCopyFileName, true);
                }
                catch
                {
                    // the file may be in use, will try to delete it anyway
                }
            }

            // Detaches the old targets and deletes the old file, but keeps its log files until the
            // new configuration succeeds.
            Deactivate();

            // After writing and activating, only old log paths absent from the new names
            // (case-insensitive) are deleted. For example, old {A.log, B.log} against new {b.log,
            // C.log} deletes only A.log and its pattern matches.
            try
            {
                // write configuration
                var dir = Path.GetDirectoryName(ConfigurationFullFileName);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.WriteAllText(ConfigurationFullFileName, configuration);

                // activate configuration file                
                Activate();

                // delete old log files if needed
                DeleteLogFiles(logFileFullNames.Where(p => !LogFileFullNames.Contains(p, StringComparer.InvariantCultureIgnoreCase)).ToArray(), true);
            }
            catch
            {
                // delete configuration file we just produced
                if (File.Exists(ConfigurationFullFileName))
                {
                    // Removes the new file so the backup can be moved into its place.
                    File.Delete(ConfigurationFullFileName);
                }

                // restore old configuration
                if (File.Exists(tmpCopyFileName))
                {
                    try
                    {
                        // Move succeeds here because the target path was just cleared. A failure
                        // to move or to re-activate is swallowed so the original exception is the
                        // one rethrown.
                        File.Move(tmpCopyFileName, ConfigurationFullFileName);
                        Activate();
                    }
                    catch
                    {
                        // ingore
                    }
                }

                throw;
            }
            finally
            {
                // Cleans up the backup after success. After a successful restore the file has
                // already been moved away.
                if (File.Exists(tmpCopyFileName))
                {
                    File.Delete(tmpCopyFileName);
                }
            }
        }

        /// <summary>
        /// The names of the targets this instance owns. Their order decides LogFileFullName, and
        /// AttachConfiguration requires at least one of them to exist.
        /// </summary>
        protected abstract IEnumerable<string> TargetNames { get; }

        protected void RemoveRulesByTargetName(LoggingConfiguration configuration, string targetName)
        {
            // Both loops iterate over snapshots, because rules and targets are removed while
            // looping.
            foreach (var rule in configuration.LoggingRules.ToArray())
            {
                foreach (var target in rule.Targets.ToArray().Where(p => p.Name == targetName))
                {
                    rule.Targets.Remove(target);
                    // A rule left with no targets is dropped, and the break stops scanning the
                    // removed rule.
                    if (!rule.Targets.Any())
                    {
                        configuration.LoggingRules.Remove(rule);
                        break;
                    }
                }
            }
        }

        protected void RemoveTargetByName(LoggingConfiguration configuration, string targetName)
        {
            var target = configuration.FindTargetByName(targetName);
            if (target != null)
            {
                // A wrapper's inner target is removed first, recursively, along with its rules.
                if (target is WrapperTargetBase wrapperTarget)
                {
                    if (wrapperTarget.WrappedTarget != null && !string.IsNullOrWhiteSpace(wrapperTarget.WrappedTarget.Name))
                    {
                        RemoveTargetByName(configuration, wrapperTarget.WrappedTarget.Name);
                    }
                }
                RemoveRulesByTargetName(configuration, targetName);
                configuration.RemoveTarget(targetName);
            }
        }

        protected void AttachConfiguration(LoggingConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Owned names are resolved in the incoming configuration. Names it does not define are
            // skipped, and if none resolve the method throws.
            var targetsToRemove = TargetNames.Select(p => configuration.FindTargetByName(p)).Where(p => p != null).Distinct().ToArray();
            if (targetsToRemove.Any())
            {
                // Merges into the current global configuration, or a new empty one, so targets
                // outside TargetNames stay attached.
                var loggingRules = LogManager.Configuration ?? new LoggingConfiguration();

                // Maps each incoming rule to the names of owned targets it referenced, so it can
                // be re-pointed at the merged instances.
                var rules = new Dictionary<LoggingRule, List<string>>();
                // Records a name only for rules of the incoming configuration that directly list
                // that target.
                void AddTargetToRules(Target target)
                {
                    var rulesToUpdate = configuration.LoggingRules.Where(p => p.Targets.Any(t => t == target)).ToArray();
                    foreach (var rule in rulesToUpdate)
                    {
                        if (!rules.ContainsKey(rule))
                        {
                            rules.Add(rule, new List<string>());
                        }
                        rules[rule].Add(target.Name);
                    }
                }                

                foreach (var target in targetsToRemove)
                {
                    // Existing targets with the same name, and their rules, are removed first, so
                    // re-attaching replaces them instead of duplicating them.
                    RemoveTargetByName(loggingRules, target.Name);
                    if (target is WrapperTargetBase wrapperTarget)
                    {
                        if (wrapperTarget.WrappedTarget != null)
                        {
                            RemoveTargetByName(loggingRules, wrapperTarget.WrappedTarget.Name);
                            // The wrapped target is registered before its wrapper, with its own
                            // name.
                            loggingRules.AddTarget(wrapperTarget.WrappedTarget.Name, wrapperTarget.WrappedTarget);
                            AddTargetToRules(wrapperTarget.WrappedTarget);
                        }
                    }
                    loggingRules.AddTarget(target.Name, target);
                    AddTargetToRules(target);
                }

                // Only incoming rules that referenced an owned target are copied. Their target
                // lists are cleared and refilled by name from the merged configuration, so the
                // incoming rule objects are changed.
                foreach (var rule in rules)
                {
                    var loggingRule = rule.Key;
                    var ruleTargets = rule.Value;
                    loggingRule.Targets.Clear();
                    foreach (var ruleTarget in ruleTargets)
                    {
                        loggingRule.Targets.Add(loggingRules.FindTargetByName(ruleTarget));
                    }
                    loggingRules.LoggingRules.Add(loggingRule);
                }

                // Assigning applies the merged configuration, and ReconfigExistingLoggers updates
                // loggers already handed out.
                LogManager.Configuration = loggingRules;
                LogManager.ReconfigExistingLoggers();

                // Calls Win32.SetFullControlPermissionsToCurrentAccount once per distinct log
                // directory, taken from the configuration file on disk. Failures are ignored.
                foreach (var logsPath in LogFileFullNames.Select(p => Path.GetDirectoryName(p)).Distinct().ToArray())
                {
                    try
                    {
                        Win32.SetFullControlPermissionsToCurrentAccount(logsPath);
                    }
                    catch 
                    {                        
                        // Ignore exceptions
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("The configuration must contain at least one target with the name defined in TargetNames (\"" + String.Join(", ", TargetNames) + "\").");
            }            
        }

        protected void DetachConfiguration()
        {
            var loggingConfiguration = LogManager.Configuration;
            if (loggingConfiguration != null)
            {
                // Removal goes by name, so targets that were never attached are simply not found.
                var targetsToRemove = TargetNames.ToArray();
                if (targetsToRemove.Any())
                {
                    foreach (var target in targetsToRemove)
                    {
                        RemoveTargetByName(loggingConfiguration, target);
                    }
                    // Reassigning makes NLog apply the removals to running loggers.
                    LogManager.Configuration = loggingConfiguration;
                    LogManager.ReconfigExistingLoggers();
                }
            }
        }

        /// <summary>
        /// For "C:\logs\svc.log" this yields "svc.log" and "svc.*.log", the second matching names
        /// such as "svc.1.log". A blank name yields "*", which matches every file in the folder.
        /// </summary>
        protected static IEnumerable<string> GetSearchPatterns(string fileName)
        {
            if (String.IsNullOrWhiteSpace(fileName))
            {
                yield return "*";
            }
            else
            {
                yield return Path.GetFileName(fileName);
                yield return Path.GetFileNameWithoutExtension(fileName) + ".*" + Path.GetExtension(fileName);
            }
        }

        /// <summary>
        /// Deletes all log files.
        /// </summary>
        public void DeleteLogFiles(bool ignoreErrors = true)
        {
            DeleteLogFiles(LogFileFullNames, ignoreErrors);
        }

        /// <summary>
        /// Missing directories are skipped. With ignoreErrors false, the first failed delete stops
        /// the loop and is rethrown.
        /// </summary>
        protected static void DeleteLogFiles(IEnumerable<string> logFileFullNames, bool ignoreErrors = true)
        {
            foreach (var logFileFullName in logFileFullNames)
            {
                var logFilesPath = Path.GetDirectoryName(logFileFullName);
                if (Directory.Exists(logFilesPath))
                {
                    foreach (var searchPattern in GetSearchPatterns(logFileFullName))
                    {
                        foreach (var file in Directory.EnumerateFiles(logFilesPath, searchPattern))
                        {
                            try
                            {
                                File.Delete(file);
                            }
                            catch
                            {
                                if (!ignoreErrors)
                                {
                                    throw;
                                }
                            }
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Returns upload session ids mapped to the files that the compression step produced.
        /// </summary>
        public virtual IDictionary<string, IEnumerable<FileInfo>> GetFilesForUpload()
        {
            return GetFilesForUpload(LogFileFullNames);
        }

        protected static IDictionary<string, IEnumerable<FileInfo>> GetFilesForUpload(IEnumerable<string> logFileFullNames)
        {
            var filesToUpload = new Dictionary<string, IEnumerable<FileInfo>>();

            try
            {
                // Paths are grouped by upper-cased directory, so directories that differ only in
                // case form one group. The upper-cased key is then used as the path itself.
                foreach (var logsPathGroup in logFileFullNames.GroupBy(p => Path.GetDirectoryName(p).ToUpper()).ToArray())
                {
                    var logsPath = logsPathGroup.Key;
                    if (Directory.Exists(logsPath))
                    {
                        // Patterns from every log name in that folder are merged and de-duplicated
                        // before compression.
                        var allSearchPatterns = logsPathGroup.SelectMany(p => GetSearchPatterns(p)).Distinct().ToArray();

                        // Compression is attempted only when at least one file matches some
                        // pattern.
                        if (allSearchPatterns.Where(p => Directory.EnumerateFiles(logsPath, p).Any()).Any())
                        {
                            // there are files to compress
                            var sessionId = Guid.NewGuid().ToString();
                            var files = FileMovedHandler.Compress(logsPath, sessionId, allSearchPatterns);
                            // A folder whose compression yields no files adds no entry.
                            if (files.Any())
                            {
                                // there are compressed files
                                filesToUpload.Add(sessionId, files);
                            }
                        }
                    }
                }
            }
            catch
            {
                // On any failure, session folders already recorded are removed through
                // DeleteUploadSessionFolder before rethrowing, so a partial result is never
                // returned.
                foreach (var fileToUpload in filesToUpload)
                {
                    FileMovedHandler.DeleteUploadSessionFolder(fileToUpload.Key);
                }

                throw;
            }

            return filesToUpload;
        }
    }
}
