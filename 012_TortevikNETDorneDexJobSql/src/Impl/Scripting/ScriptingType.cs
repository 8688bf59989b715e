namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting
{
	/// <summary>
	/// Scripting mechanism
	/// </summary>
	public enum ScriptingType : byte
	{
		/// <summary>
		/// The mechanism utilizes SMO.Scripter object.
		/// </summary>
		ByScripter,
		/// <summary>
		/// The mechanism utilizes SMO.Transfer object.
		/// </summary>
		ByTransfer
	}
}
