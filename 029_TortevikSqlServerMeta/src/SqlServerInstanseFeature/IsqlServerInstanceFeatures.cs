/*
 * Adds engine capabilities to the general server features: snapshot support and the preferred
 * export format, bacpac, dacpac or SQL.
 */
using Tortevik.SqlServerMeta.ServerFeature;

namespace Tortevik.SqlServerMeta.SqlServerInstanseFeature
{
    public interface ISqlServerEngineFeatures : ISqlServerFeatures
    {
        bool CanCreateSnapshot { get; }
        SqlServerExportType PreferExportType { get; }
    }

    public enum SqlServerExportType : byte
    {
        Bacpac = 0,
        Dacpac = 1,
        Sql = 2
    }
}
