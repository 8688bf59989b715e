/*
 * Replaces $(name) placeholders in job import JSON with their values. A name wrapped in percent
 * signs is read from an environment variable. Any other name is an app variable, and only
 * server-name is handled: it resolves to the agent name reported by the configuration service. An
 * unknown name throws InvalidOperationException, which aborts the whole replacement. Each distinct
 * name is resolved at most once per call.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Job.Cli.Ext
{
    internal static class JobImportExt
    {
        internal static ImportJobRequest UpdateVariablesInJson(this ImportJobRequest request)
        {
            // The request is changed in place, and the same instance is returned so calls can be
            // chained.
            request.JobDataJson =  UpdateVariablesInJson(request.JobDataJson);
            return request;
        }

        internal static string UpdateVariablesInJson(string json)
        {
            // The cache lives for one call only. For example, $(server-name) appearing three times
            // queries the configuration service once. Keys compare case-sensitively, so
            // $(Server-Name) and $(server-name) are cached separately.
            var variables = new Dictionary<string, string>();

            return Regex.Replace(
                input: json,
                pattern: @"\$\((?'name'[a-z0-9\-_]+|\%[a-z0-9\-_]+\%)\)",
                evaluator: m =>
                           {
                               string name = m.Groups["name"].Value;
                               
                               if (variables.ContainsKey(name))
                               {
                                   return variables[name];
                               }
                               
                               // For a name like "%TEMP%", the percent signs are trimmed and the
                               // environment variable "TEMP" is looked up.
                               variables[name] = Regex.IsMatch(name, @"\%[^%]+\%", RegexOptions.IgnoreCase)
                                                     ? GetSysVariableValue(name.Trim('%'))
                                                     : GetAppVariableValue(name);

                               return variables[name];
                           },
                options: RegexOptions.IgnoreCase | RegexOptions.Multiline
            );
        }

        private static string GetAppVariableValue(string varName)
        {
            switch (varName)
            {
                // The match ignores case, so "SERVER-NAME" also resolves.
                case string s when "server-name".Equals(s, StringComparison.InvariantCultureIgnoreCase):
                    return GetAgentName();
                default:
                    throw new InvalidOperationException($"Unknown app variable: \"{varName}\".");
            }
        }

        private static string GetSysVariableValue(string varName)
        {
            // A variable that is not set returns null, which triggers the exception.
            return Environment.GetEnvironmentVariable(varName) ??
                   throw new InvalidOperationException($"Unknown system variable: \"{varName}\".");
        }

        private static string GetAgentName()
        {
            // Each call asks the configuration service again; the per-call cache above keeps this
            // to once per replacement.
            var config = LocalChannels.CreateConfigurationServiceFactory()
                                      .UsingF(a => a.GetAgentIdentificator());

            return config.AgentName;
        }
    }
}
