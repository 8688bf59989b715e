/*
 * Thin wrapper over Json.NET that every CreateInstance and JobDestinationDataInfo.ToString here go
 * through. A null object serializes to an empty string, and a null or empty string deserializes to
 * default(T), so the two directions round-trip on null.
 */
using Newtonsoft.Json;

namespace Net.Tortevik.DorneDex.Messages.Data.Serialization
{
	public static class DataSerialization
	{
		public static string Serialize(object obj)
		{
			return obj == null ?
				string.Empty :
				JsonConvert.SerializeObject(obj);
		}

		public static T Deserialize<T>(string json)
		{
			return string.IsNullOrEmpty(json) ?
				default(T) :
				JsonConvert.DeserializeObject<T>(json);
		}
	}


}
