/*
 * Serializable pair of integers, check interval and check duration. ToString renders each as its
 * name and a quoted value, so interval 30 and duration 600 give CheckInterval:"30";
 * CheckDuration:"600".
 */
using System.Runtime.Serialization;


namespace Net.Tortevik.DorneDex.Messages.Client.Core
{


    [DataContract]
    public class RequestParameters
    {
        [DataMember]
        public int CheckInterval { get; set; }

        [DataMember]
        public int CheckDuration { get; set; }


        public override string ToString()
        {
            return string.Format("{0}:\"{1}\"; {2}:\"{3}\"",
                nameof(CheckInterval), CheckInterval, nameof(CheckDuration), CheckDuration);
        }
    }


}
