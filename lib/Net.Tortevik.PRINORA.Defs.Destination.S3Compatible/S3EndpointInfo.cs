namespace Net.Tortevik.PRINORA.Defs.Destination.S3Compatible
{
	/// <summary>
	/// One endpoint a preset offers: a name to show and its address. A struct, so the default
	/// (no endpoint) has a null address.
	/// </summary>
	public struct S3EndpointInfo
	{
		public S3EndpointInfo(string name, string endPoint)
		{
			Name = name;
			EndPoint = endPoint;
		}

		public string Name { get; }

		public string EndPoint { get; }
	}
}
