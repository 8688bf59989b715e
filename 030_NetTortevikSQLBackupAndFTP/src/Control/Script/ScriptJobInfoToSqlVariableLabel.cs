/*
 * Builds the hint text shown for a script from its ScriptInfoModel, choosing before- or
 * after-execution wording. Job settings are reached through the model's ScriptsInfo and JobInfo;
 * if that chain breaks the result is null. Full SQL Server jobs always get the hint without
 * variables, while other jobs list their available backup type variable values unless exactly one
 * exists. PostgreSQL servers get an extra note appended. Only one-way use is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts;
using Net.Tortevik.PRINORA.Context.Resources;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Script
{
    public class ScriptJobInfoToSqlVariableLabel : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is null or not a ScriptInfoModel throws instead of producing a hint.
            var model = value as ScriptInfoModel ?? throw new InvalidOperationException($"Unexpected type of {value}. Please use {typeof(ScriptInfoModel)}.");
            var jobSettings = model.ScriptsInfo?.JobInfo?.JobSettings;
            string text;
            if (jobSettings == null)
            {
                text = null;
            }
            else if (jobSettings.JobType.Value == JobType.FullSqlServer)
            {
                text = model.ScriptExecType.Value == ScriptExecType.BeforeExecution ? Resource.Ui_SqlScriptHintWithoutSqlVar : Resource.Ui_SqlScriptAfterHintWithoutSqlVar;
            }
            else if (model.ScriptExecType.Value == ScriptExecType.BeforeExecution)
            {
                // With one available value the hint without variables is used; otherwise the
                // values are joined with ", ", so two values A and B become "A, B", passed as the
                // single format argument.
                text = jobSettings.JobCredentials.Features.AvailableValueSuccessBackupTypeVar.Length == 1 ?
                Resource.Ui_SqlScriptHintWithoutSqlVar : 
                string.Format(Resource.Ui_SqlScriptHint, string.Join(", ", jobSettings?.JobCredentials?.Features?.AvailableValueSuccessBackupTypeVar ?? new string[0]));
            }
            else
            {
                text = jobSettings.JobCredentials.Features.AvailableValueSuccessBackupTypeVar.Length == 1 ? 
                Resource.Ui_SqlScriptAfterHintWithoutSqlVar :
                string.Format(Resource.Ui_SqlScriptAfterHint, string.Join(", ", jobSettings?.JobCredentials?.Features?.AvailableValueSuccessBackupTypeVar ?? new string[0]));
            }
            // A missing credential or server type counts as LocalSqlServer, so the PostgreSQL note
            // is added only when PostgreSql is set explicitly.
            if ((jobSettings?.JobCredentials?.ServerType?.Value ?? global::Tortevik.SqlServerMeta.ServerType.LocalSqlServer) == global::Tortevik.SqlServerMeta.ServerType.PostgreSql)
            {
                text += Resource.Ui_PostgresqlChangeDatabaseContext;
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting a hint back to a model is not possible, so any attempt throws.
            throw new InvalidOperationException();
        }
    }
}
