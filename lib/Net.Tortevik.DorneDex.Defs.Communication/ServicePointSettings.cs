using System.Net;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Communication
{
	/// <summary>
	/// Process-wide settings of the framework's HTTP connections; a null value keeps the
	/// framework's own.
	/// </summary>
	[DataContract]
	public class ServicePointSettings
	{
		[XmlAttribute("DefaultConnectionLimit")]
		[DataMember]
		public int? DefaultConnectionLimit { get; set; }

		[XmlAttribute("UseNagleAlgorithm")]
		[DataMember]
		public bool? UseNagleAlgorithm { get; set; }

		/// <summary>
		/// Applies the set values to ServicePointManager.
		/// </summary>
		public void Initialize()
		{
			if (DefaultConnectionLimit.HasValue && DefaultConnectionLimit.Value > 0)
				ServicePointManager.DefaultConnectionLimit = DefaultConnectionLimit.Value;
			if (UseNagleAlgorithm.HasValue)
				ServicePointManager.UseNagleAlgorithm = UseNagleAlgorithm.Value;
		}
	}
}
