/*
 * Byte-backed list of application kinds; Unknown is zero and so is the default value.
 */
namespace Net.Tortevik.DorneDex.Provider.Business
{
	public enum ApplicationType : byte
	{
		Unknown,
		DorneDex,
		Prinora,
		DorneDexAgent,
		DorneDexJobAgent,
		PrinoraJobAgent
	}
}
