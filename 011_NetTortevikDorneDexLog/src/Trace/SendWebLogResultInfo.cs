/*
 * Result of sending a web log: flags for supported, success and allowed, plus an error message.
 */
using System;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class SendWebLogResultInfo
    {
        [DataMember] public Boolean IsSupported { get; set; }
        [DataMember] public Boolean IsSuccess { get; set; }
        [DataMember] public Boolean IsAllowed { get; set; }
        [DataMember] public String ErrorMessage { get; set; }

        /// <summary>
        /// Example: IsSupported:True; IsSuccess:False; IsAllowed:True; ErrorMessage: with nothing
        /// after the last colon when ErrorMessage is null.
        /// </summary>
        public override string ToString()
        {
            return
                $"{nameof(IsSupported)}:{IsSupported}; {nameof(IsSuccess)}:{IsSuccess}; {nameof(IsAllowed)}:{IsAllowed}; {nameof(ErrorMessage)}:{ErrorMessage}";
        }
    }
}
