namespace Net.Tortevik.PRINORA.Defs.Def
{
	/// <summary>
	/// Release stage of an application (AboutApp.GetAppStage). Unknown, Alpha, Beta and Release have
	/// the values of the web service's application stage, which requests carry.
	/// </summary>
	public enum Stage : byte
	{
		Unknown = 0,

		Alpha = 1,

		Beta = 2,

		Release = 3,

		/// <summary>A build that is being developed; it is never shipped.</summary>
		InDevelopment = 4
	}
}
