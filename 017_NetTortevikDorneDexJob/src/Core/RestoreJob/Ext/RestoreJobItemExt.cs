/*
 * Extension methods on restore descriptions: whether renaming applies, which database name a
 * restore targets, and whether an item stands for the last point.
 */
using System;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using NLog;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob.Ext
{
    public static class RestoreJobItemExt
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public static bool UseRenaming(this IRestoreObjectInfo value)
        {
            var log = Log;
            log.Debug("{0}. Begin. Value: \"{1}\".", nameof(UseRenaming), value);
            // An explicit IsUseRenaming wins. When it is null, renaming is assumed whenever the
            // names differ: ObjectName "Sales" with RenameTo "Sales2" gives true, while equal
            // names give false.
            var res = value.IsUseRenaming ?? (value.ObjectName != value.RenameTo);
            log.Debug("{0}. Return: \"{1}\".", nameof(UseRenaming), res);
            return res;
        }

        public static string GetTargetDatabaseName(this IRestoreObjectInfo restoreObjectInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. RestoreObjectInfo: \"{1}\".", nameof(GetTargetDatabaseName), restoreObjectInfo);
            string res;         
            // There are three cases. With no flag, ObjectName is used when RenameTo is null or
            // empty. With the flag true, a RenameTo is required and its absence throws. With the
            // flag false, ObjectName is always kept.
            if (!restoreObjectInfo.IsUseRenaming.HasValue)
            {
                res = string.IsNullOrEmpty(restoreObjectInfo.RenameTo) ? restoreObjectInfo.ObjectName : restoreObjectInfo.RenameTo;
            }
            else if (restoreObjectInfo.IsUseRenaming.Value)
            {
                if (string.IsNullOrEmpty(restoreObjectInfo.RenameTo))
                {
                    throw new InvalidOperationException(Strings.Job_RestoreDatabaseNameEmptyError);
                }
                res = restoreObjectInfo.RenameTo;
            }
            else
            {
                res = restoreObjectInfo.ObjectName;
            }         
            log.Debug("{0}. Return: \"{1}\".", nameof(GetTargetDatabaseName), res);
            return res;
        }

        public static bool IsLast(this IRestoreJobItemInfo item)
        {
            // An item without a DateTime counts as the last one.
            return !item.DateTime.HasValue;
        }
    }
}
