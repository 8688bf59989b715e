using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Common
{
	/// <summary>
	/// Wire envelope for service replies. A default-constructed instance carries Code Ok, since Ok
	/// is 0.
	/// </summary>
	[DataContract]
	public class ResponseInfo<T>
	{
		public ResponseInfo()
		{
		}

		public ResponseInfo(T value)
		{
			Value = value;
		}

		public ResponseInfo(T value, ResponseCode code)
		{
			Value = value;
			Code = code;
		}

		[DataMember]
		public T Value { get; set; }

		[DataMember]
		public ResponseCode Code { get; set; }
	}
	
	/// <summary>
	/// Numeric values are sent as they stand; keep them fixed.
	/// </summary>
	[DataContract]
	public enum ResponseCode
	{
		[EnumMember]
		Ok = 0,
		[EnumMember]
		PasswordNeeded = 2,
		[EnumMember]
		InvalidPassword = 3,
		/// <summary>
		/// The web service is under maintenance (App Config waits and says so).
		/// </summary>
		[EnumMember]
		ServerMaintenance = 4
	}
}
