using System;

namespace Net.Tortevik.DorneDex.Tools.Wcf
{
	/// <summary>
	/// A WCF call that timed out, with the address of the endpoint it called.
	/// </summary>
	[Serializable]
	public class WcfTimeoutException : TimeoutException
	{
		public WcfTimeoutException(System.Uri endPoint, Exception innerException)
			: base($"The call to \"{endPoint}\" timed out.", innerException)
		{
			EndPoint = endPoint;
		}

		public System.Uri EndPoint { get; }
	}
}
