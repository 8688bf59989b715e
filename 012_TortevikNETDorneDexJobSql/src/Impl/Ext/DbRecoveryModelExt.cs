/*
 * Maps a database recovery model to its display name from the localized resource strings.
 */
using Net.Tortevik.DorneDex.Client.Resources.Data;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Ext
{
    public static class DbRecoveryModelExt
    {
        public static string GetName(this DbRecoveryModel recoveryModel)
        {
            switch (recoveryModel)
            {
                case DbRecoveryModel.Simple:
                    return Strings.Sql_SimpleRecoveryModelName;
                case DbRecoveryModel.BulkLogged:
                    return Strings.Sql_BulkLoggedRecoveryModelName;
                case DbRecoveryModel.Full:
                    return Strings.Sql_FullRecoveryModelName;
                // Any other value, including an integer cast to the enum that names no member,
                // falls back to the unknown-model name.
                default:
                    return Strings.Sql_UnknownRecoveryModelName;
            }
        }
    }
}
