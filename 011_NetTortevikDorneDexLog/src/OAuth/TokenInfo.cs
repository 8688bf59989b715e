/*
 * Data contract for an access token with its type and its creation and expiry times.
 */
namespace Net.Tortevik.DorneDex.Log.OAuth
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class TokenInfo
    {
        [DataMember]
        public string AccessToken { get; set; }

        [DataMember]
        public string TokenType { get; set; }

        [DataMember]
        public DateTime CreatedAt { get; set; }

        [DataMember]
        public DateTime? ExpiresAt { get; set; }

        public override string ToString()
        {
            // Prints the token's hash code instead of the token itself. A null token or ExpiresAt
            // prints as empty, and the times use the round-trip o format.
            return $"{nameof(this.TokenType)}:{this.TokenType}; {nameof(this.AccessToken)}.HashCode:{this.AccessToken?.GetHashCode()}; " + $"{nameof(this.CreatedAt)}:{this.CreatedAt:o}; {nameof(this.ExpiresAt)}:{this.ExpiresAt:o}";
        }
    }
}
