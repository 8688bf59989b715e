/*
 * Defines an interface with one readable and writable boolean property, IntegratedSecurity.
 */
namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	public interface IIntegratedSecurityDatabaseConnectionInfo
	{
		bool IntegratedSecurity { get; set; }
	}
}
