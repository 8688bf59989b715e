/*
 * Layers extra NLog configuration files on top of the running LogManager configuration and takes
 * them off again. Attaching loads a file and copies its named targets, their wrapped targets and
 * the rules that use them into the current configuration. It then reassigns that configuration and
 * reconfigures existing loggers; detaching removes the file's targets by name. Attached files are
 * tracked in a static dictionary keyed by path, and changes happen under a lock on it. Updating
 * rewrites a file and attaches it again.
 */
using Net.Tortevik.DorneDex.Tools;
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Net.Tortevik.DorneDex.Tools.DynamicLog
{
    public static class NLogHandler
    {
        /// <summary>
        /// Maps each attached path to the configuration loaded from it, which supplies the target
        /// names to remove on detach; it is also the lock object.
        /// </summary>
        private static readonly Dictionary<string, LoggingConfiguration> Configurations = new Dictionary<string, LoggingConfiguration>();

        /// <summary>
        /// Drops targetName from every rule and deletes a rule once it has no targets left. The
        /// rules are copied to an array first because rules are removed from LoggingRules during
        /// the loop.
        /// </summary>
        private static void RemoveRulesByTargetName(LoggingConfiguration configuration, string targetName)
        {
            var rules = configuration.LoggingRules.ToArray();
            foreach (var rule in rules)
            {
                var targets = rule.Targets.Where(p => p.Name == targetName).ToArray();
                foreach (var target in targets)
                {
                    rule.Targets.Remove(target);
                    if (!rule.Targets.Any())
                    {
                        configuration.LoggingRules.Remove(rule);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Recurses first into a wrapped target that has a name, then clears the target from rules
        /// and removes it; an unknown name does nothing.
        /// </summary>
        private static void RemoveTargetByName(LoggingConfiguration configuration, string targetName)
        {
            var target = configuration.FindTargetByName(targetName);
            if (target != null)
            {
                if (target is NLog.Targets.Wrappers.WrapperTargetBase wrapper && wrapper.WrappedTarget != null && !string.IsNullOrWhiteSpace(wrapper.WrappedTarget.Name))
                {
                    RemoveTargetByName(configuration, wrapper.WrappedTarget.Name);
                }

                RemoveRulesByTargetName(configuration, targetName);
                configuration.RemoveTarget(targetName);
            }
        }

        /// <summary>
        /// A path that was never attached is a no-op. The configuration is assigned back after the
        /// removals so existing loggers stop writing to those targets.
        /// </summary>
        public static void DetachConfiguration(string configurationFilePath)
        {
            var logger = Log;

            logger.Debug(
                "{0}. Begin. Configuration path: \"{1}\".",
                nameof(DetachConfiguration),
                configurationFilePath);

            lock (Configurations)
            {
                if (Configurations.TryGetValue(configurationFilePath, out var configurationToDetach))
                {
                    var configuration = LogManager.Configuration;
                    if (configuration != null)
                    {
                        var configuredNamedTargets = configurationToDetach.ConfiguredNamedTargets.Select(p => p.Name).ToArray();
                        foreach (var target in configuredNamedTargets)
                        {
                            configuration.RemoveTarget(target);
                        }

                        LogManager.Configuration = configuration;
                        LogManager.ReconfigExistingLoggers();
                    }

                    Configurations.Remove(configurationFilePath);
                }
            }

            logger.Debug(
                "{0}, Return.",
                nameof(DetachConfiguration));
        }

        /// <summary>
        /// Detaches every configuration file attached so far, leaving the main configuration.
        /// </summary>
        public static void RemoveConfiguration()
        {
            string[] paths;
            lock (Configurations)
            {
                // Keys are copied because DetachConfiguration removes entries, which would break
                // enumerating Keys directly.
                paths = Configurations.Keys.ToArray();
            }
            foreach (var path in paths)
            {
                DetachConfiguration(path);
            }
        }

        public static void AttachConfiguration(string configurationFilePath)
        {
            var logger = Log;

            logger.Debug(
                "{0}. Begin. Configuration path: \"{1}\".",
                nameof(AttachConfiguration),
                configurationFilePath);

            lock (Configurations)
            {
                try
                {
                    // Attaching a path already attached does nothing, so targets are not added
                    // twice.
                    if (!Configurations.ContainsKey(configurationFilePath))
                    {
                        // Errors are not ignored and auto-reload is off, so a bad file throws here
                        // and the file is not watched.
                        var configuration = new XmlLoggingConfiguration(configurationFilePath, false) { AutoReload = false };
                        var currentConfiguration = LogManager.Configuration ?? new LoggingConfiguration();

                        var targets = configuration.ConfiguredNamedTargets.ToArray();
                        // A file target whose name already exists aborts the attach before the
                        // current configuration is changed.
                        var conflictingTargetNames = targets.Where(p => currentConfiguration.FindTargetByName(p.Name) != null).Select(p => p.Name).ToArray();
                        if (conflictingTargetNames.Any())
                        {
                            throw new InvalidOperationException(
                                $"Current NLog configuration already contains target(s): \"{string.Join(", ", conflictingTargetNames)}\"");
                        }

                        var rules = new Dictionary<LoggingRule, List<string>>();
                        // Records, for each rule of the file that references the given target,
                        // that target's name. Rules that use none of the file's named targets are
                        // never copied.
                        void RemapRules(Target target)
                        {
                            var rulesBelongingToTarget = configuration.LoggingRules
                                .Where(p => p.Targets.Any(t => t == target))
                                .ToArray();
                            foreach (var rule in rulesBelongingToTarget)
                            {
                                if (!rules.ContainsKey(rule))
                                {
                                    rules.Add(rule, new List<string>());
                                }
                                rules[rule].Add(target.Name);
                            }
                        }

                        foreach (var configurationNamedTarget in targets)
                        {
                            RemoveTargetByName(currentConfiguration, configurationNamedTarget.Name);
                            if (configurationNamedTarget is NLog.Targets.Wrappers.WrapperTargetBase wrapperTarget && wrapperTarget.WrappedTarget != null)
                            {
                                RemoveTargetByName(currentConfiguration, wrapperTarget.WrappedTarget.Name);

                                currentConfiguration.AddTarget(wrapperTarget.WrappedTarget.Name, wrapperTarget.WrappedTarget);
                                RemapRules(wrapperTarget.WrappedTarget);
                            }

                            currentConfiguration.AddTarget(configurationNamedTarget.Name, configurationNamedTarget);
                            RemapRules(configurationNamedTarget);
                        }

                        foreach (var rule in rules)
                        {
                            var loggingRule = rule.Key;

                            // Rules are rebuilt from names so they point at the targets registered
                            // in the current configuration; a rule using targets A and B is
                            // re-added once, with both.
                            loggingRule.Targets.Clear();
                            foreach (var ruleTarget in rule.Value)
                            {
                                loggingRule.Targets.Add(currentConfiguration.FindTargetByName(ruleTarget));
                            }

                            currentConfiguration.LoggingRules.Add(loggingRule);
                        }

                        // Assigning the property applies the changed configuration;
                        // ReconfigExistingLoggers updates loggers already handed out.
                        LogManager.Configuration = currentConfiguration;
                        LogManager.ReconfigExistingLoggers();

                        Configurations.Add(configurationFilePath, configuration);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, nameof(AttachConfiguration));
                    throw;
                }
            }

            logger.Debug(
                "{0}, Return.",
                nameof(AttachConfiguration));
        }

        /// <summary>
        /// Writes the configuration text to the file (creating its folder) and attaches it anew,
        /// so a file attached before is detached first and its new targets and rules take effect.
        /// </summary>
        public static void UpdateConfiguration(string configurationFilePath, string configuration)
        {
            Log.Debug("{0}. Begin. Configuration path: \"{1}\".", nameof(UpdateConfiguration), configurationFilePath);

            // Without detaching, the path would still be registered and AttachConfiguration would
            // skip it.
            DetachConfiguration(configurationFilePath);

            var folder = System.IO.Path.GetDirectoryName(configurationFilePath);
            if (!string.IsNullOrEmpty(folder))
                System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(configurationFilePath, configuration ?? string.Empty);

            AttachConfiguration(configurationFilePath);

            Log.Debug("{0}. Return.", nameof(UpdateConfiguration));
        }

        /// <summary>
        /// The log file that an NLog configuration file writes to: the file name of its first file
        /// target (wrapped targets included), rendered for a message of no logger; null when the
        /// configuration has no file target.
        /// </summary>
        public static string GetPathOfLog(string configurationFilePath)
        {
            // Loads the file on its own, without attaching it, only to inspect its targets.
            var configuration = new XmlLoggingConfiguration(configurationFilePath);
            foreach (var target in configuration.AllTargets)
            {
                var current = target;
                // Follows nested wrappers down to the innermost target.
                while (current is NLog.Targets.Wrappers.WrapperTargetBase wrapper && wrapper.WrappedTarget != null)
                    current = wrapper.WrappedTarget;

                if (current is FileTarget fileTarget && fileTarget.FileName != null)
                    return fileTarget.FileName.Render(LogEventInfo.CreateNullEvent());
            }

            return null;
        }

        /// <summary>
        /// Looks the logger up on each access.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
