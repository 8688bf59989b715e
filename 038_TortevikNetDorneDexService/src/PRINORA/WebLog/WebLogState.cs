/*
 * Byte-sized web log states: None is 0, then Allow 1, ForbiddenByLicense 2,
 * ForbiddenBySubscription 3.
 */
namespace Tortevik.Net.DorneDex.Service.PRINORA.WebLog
{
	public enum WebLogState : byte
	{
		None = 0,
		Allow,
		ForbiddenByLicense,
		ForbiddenBySubscription
	}
}
