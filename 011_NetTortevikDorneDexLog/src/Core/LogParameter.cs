/*
 * Holds one named value of a log record, with optional extra text; each constructor calls the
 * shorter one first and then sets its own member.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Core
{
	[DataContract]
	public class LogParameter : ILogParameter
	{
		public LogParameter()
		{
		}

		public LogParameter(string name, string value) : this()
		{
			this.Name = name;
			this.Value = value;
		}

		public LogParameter(string name, string value, string additionalInfo) : this(name, value)
		{
			this.AdditionalInfo = additionalInfo;
		}

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Value { get; set; }

		[DataMember]
		public string AdditionalInfo { get; set; }
	}
}
