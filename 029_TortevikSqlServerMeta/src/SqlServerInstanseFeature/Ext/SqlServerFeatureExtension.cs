/*
 * Maps an export type to a file extension: Bacpac gives ".bacpac", Dacpac gives ".dacpac", and any
 * other value falls back to ".bacpac". These strings match the extension constants in
 * CloudSqlServerFeatures.
 */
namespace Tortevik.SqlServerMeta.SqlServerInstanseFeature.Ext
{
    public static class SqlServerFeatureExtension
    {
        public static string GetExtenstion(this SqlServerExportType sqlServerExportType)
        {
            switch (sqlServerExportType)
            {
                case SqlServerExportType.Bacpac:
                    return ".bacpac";
                case SqlServerExportType.Dacpac:
                    return ".dacpac";
                default:
                    return ".bacpac";
            }
        }
    }
}
