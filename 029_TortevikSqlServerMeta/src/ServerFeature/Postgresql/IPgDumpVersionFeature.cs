/*
 * Defines one interface whose single member is a read-only string array.
 */
namespace Tortevik.SqlServerMeta.ServerFeature.Postgresql
{
    public interface IPgDumpVersionFeature
    {
        string[] SupportedParameters { get; }
    }
}
