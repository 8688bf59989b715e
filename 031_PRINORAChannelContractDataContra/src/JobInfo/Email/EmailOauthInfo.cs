/*
 * Holds the OAuth state for a mail account: the access and refresh tokens, the access expiry time
 * and the account's email address.
 */
using System;
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Email
{
    [DataContract]
    public class EmailOauthInfo
    {
        [DataMember]
        public string AccessToken { get; set; }

        [DataMember]
        public string RefreshToken { get; set; }

        [DataMember]
        public DateTime ExpiresAt { get; set; }

        [DataMember]
        public string AccountEmail { get; set; }
    }
}
