/*
 * Serializable wrapper that pairs a value-type value with an IncludeEmpty flag, used for the date
 * filters in requests.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.ClientContent
{
    [DataContract]
    public class NullableParameter<T>
        where T : struct
    {
        [DataMember]
        public T Value { get; set; }

        [DataMember]
        public bool IncludeEmpty { get; set; }
    }
}
