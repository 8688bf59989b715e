using Tortevik.SqlServerMeta.SqlServerInstanseFeature;

namespace Tortevik.SqlServerMeta.ServerFeature
{
    /// <summary>
    /// Same cloud backup rules as Amazon RDS; differs only in allowing snapshots and preferring
    /// .bacpac.
    /// </summary>
    public class AzureSqlServerFeatures : CloudSqlServerFeatures, ISqlServerEngineFeatures
    {
        /// <summary>
        /// Determine if you can create a snapshot for this DB
        /// </summary>
        public bool CanCreateSnapshot => true;
        public SqlServerExportType PreferExportType => SqlServerExportType.Bacpac;
    }
}
