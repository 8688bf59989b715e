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
		InDevelopment = 4,

		/// <summary>
		/// The release of another edition of the product, under which the service's mail goes out
		/// without a licence check; no application of this build is at this stage.
		/// </summary>
		RELEASE_NET_PHP = 5
	}
}
