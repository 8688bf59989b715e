using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	/// <summary>
	/// How the back end reaches the network: the web connection (direct or through a proxy), the
	/// process-wide service point settings, the FTP and socket (SFTP) connections and Expect: 100-continue. Kept as XML in the "Client"
	/// settings node under "ConnectionSettings"; a null value leaves the framework's default.
	/// </summary>
	[DataContract]
	public class ConnectionSettings
	{
		[XmlAttribute("Expect100Continue")]
		[DataMember]
		public bool? Expect100Continue { get; set; }

		[XmlElement("WebConnection")]
		[DataMember]
		public WebConnectionSettings WebConnection { get; set; }

		[XmlElement("ServicePoint")]
		[DataMember]
		public ServicePointSettings ServicePoint { get; set; }

		/// <summary>How FTP servers are reached (null: directly).</summary>
		[XmlElement("FtpConnection")]
		[DataMember]
		public FtpConnectionSettings FtpConnection { get; set; }

		/// <summary>How SFTP (socket) connections are made (null: directly).</summary>
		[XmlElement("SocketConnection")]
		[DataMember]
		public SocketConnectionSettings SocketConnection { get; set; }

		/// <summary>
		/// The settings as the "Client" settings node keeps them (the XML of XDataSerializer);
		/// the defaults for a null or empty text.
		/// </summary>
		public static ConnectionSettings DeserializeInstance(string data)
		{
			if (string.IsNullOrEmpty(data))
				return GetDefault();
			return global::DorneDex.Destination.Provider.Data.XDataSerializer.LoadInstance<ConnectionSettings>(data, true) ?? GetDefault();
		}

		/// <summary>The XML the "Client" settings node keeps; protected members encrypted when asked.</summary>
		public string SerializeInstance(bool encryptProtectedProperties)
		{
			return global::DorneDex.Destination.Provider.Data.XDataSerializer.SerializeInstance(this, null, encryptProtectedProperties);
		}

		public static ConnectionSettings GetDefault()
		{
			return new ConnectionSettings
			{
				WebConnection = WebConnectionSettings.GetDefault(),
				ServicePoint = new ServicePointSettings()
			};
		}
	}
}
