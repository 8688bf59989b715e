namespace PRINORA.Channel.Contract.DataContract.Destination.OneDrive
{
	/// <summary>
	/// The values of TokenInfo.ApiServiceType for OneDrive: the API the token was issued for, numbered
	/// as the destination's own service type (Live, Graph, Graph2). Only Graph2 tokens are current;
	/// the others must be authorized again.
	/// </summary>
	public static class OneDriveApiServiceType
	{
		public const byte Live = 0;
		public const byte Graph = 1;
		public const byte Graph2 = 2;
	}
}
