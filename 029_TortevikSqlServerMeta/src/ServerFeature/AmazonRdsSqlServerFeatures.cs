using Tortevik.SqlServerMeta.SqlServerInstanseFeature;

namespace Tortevik.SqlServerMeta.ServerFeature
{
    /// <summary>
    /// Inherits the one-file, full-only backup rules of the cloud base and only adds engine
    /// features.
    /// </summary>
    public class AmazonRdsSqlServerFeatures : CloudSqlServerFeatures, ISqlServerEngineFeatures
    {
        /// <summary>
        /// Determine if you can create a snapshot for this DB
        /// </summary>
        public bool CanCreateSnapshot => false;
        /// <summary>
        /// Amazon RDS exports as .dacpac, while Azure and remote SQL Server prefer .bacpac.
        /// </summary>
        public SqlServerExportType PreferExportType => SqlServerExportType.Dacpac;
    }
}
